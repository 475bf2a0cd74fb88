// Stand-in for the XmlExplorer.TreeView library, which no registry serves.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.XPath;

namespace XmlExplorer.TreeView
{
  /// <summary>
  /// Shows an XML document as a tree, loading it on a background thread.
  /// </summary>
  public class XPathNavigatorTreeView : System.Windows.Forms.TreeView
  {
    private bool useSyntaxHighlighting;

    public XPathNavigatorTreeView()
    {
      Errors = new List<Error>();
    }

    /// <summary>
    /// Raised on the loading thread once the tree is filled or the load has failed.
    /// </summary>
    public event EventHandler LoadingFinished;

    public List<Error> Errors { get; private set; }

    public bool CopyNodeOnDrag { get; set; }

    public bool UseSyntaxHighlighting
    {
      get { return useSyntaxHighlighting; }
      set { useSyntaxHighlighting = value; Invalidate(); }
    }

    public void BeginOpen(FileInfo fileName)
    {
      BeginOpen(() => new XPathDocument(fileName.FullName));
    }

    public void BeginOpen(string xmlText)
    {
      BeginOpen(() => new XPathDocument(new StringReader(xmlText)));
    }

    private void BeginOpen(Func<XPathDocument> open)
    {
      Nodes.Clear();
      Errors.Clear();
      ThreadPool.QueueUserWorkItem(state =>
      {
        try
        {
          TreeNode[] nodes = CreateNodes(open().CreateNavigator());
          Action attach = () => Nodes.AddRange(nodes);
          if(IsHandleCreated)
          {
            Invoke(attach);
          }
          else
          {
            attach();
          }
        }
        catch(Exception exc)
        {
          Errors.Add(new Error(exc.Message));
        }
        EventHandler handler = LoadingFinished;
        if(handler != null)
        {
          handler(this, EventArgs.Empty);
        }
      });
    }

    private static TreeNode[] CreateNodes(XPathNavigator parent)
    {
      List<TreeNode> nodes = new List<TreeNode>();
      XPathNodeIterator children = parent.SelectChildren(XPathNodeType.All);
      while(children.MoveNext())
      {
        XPathNodeType type = children.Current.NodeType;
        if(type == XPathNodeType.Element || type == XPathNodeType.Text
           || type == XPathNodeType.Comment || type == XPathNodeType.ProcessingInstruction)
        {
          XPathNavigatorTreeNode node = new XPathNavigatorTreeNode(children.Current.Clone());
          node.Nodes.AddRange(CreateNodes(node.Navigator));
          nodes.Add(node);
        }
      }
      return nodes.ToArray();
    }

    public string GetXmlTreeNodeFormattedOuterXml(XPathNavigatorTreeNode node)
    {
      return node == null ? string.Empty : node.Navigator.OuterXml;
    }

    public void CopyNodeText()
    {
      if(SelectedNode != null)
      {
        Clipboard.SetText(SelectedNode.Text);
      }
    }

    public void CopyFormattedOuterXml()
    {
      XPathNavigatorTreeNode node = SelectedNode as XPathNavigatorTreeNode;
      if(node != null)
      {
        Clipboard.SetText(GetXmlTreeNodeFormattedOuterXml(node));
      }
    }

    protected override void OnDrawNode(DrawTreeNodeEventArgs e)
    {
      XPathNavigatorTreeNode node = e.Node as XPathNavigatorTreeNode;
      if(!UseSyntaxHighlighting || node == null)
      {
        e.DrawDefault = true;
      }
      else
      {
        XPathNodeType type = node.Navigator.NodeType;
        Color color = type == XPathNodeType.Element ? Color.Blue
          : type == XPathNodeType.Comment ? Color.Green
          : type == XPathNodeType.ProcessingInstruction ? Color.Purple : ForeColor;
        if(node.IsSelected)
        {
          e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
          color = SystemColors.HighlightText;
        }
        TextRenderer.DrawText(e.Graphics, node.Text, Font, e.Bounds, color, TextFormatFlags.VerticalCenter);
      }
      base.OnDrawNode(e);
    }

    protected override void OnItemDrag(ItemDragEventArgs e)
    {
      XPathNavigatorTreeNode node = e.Item as XPathNavigatorTreeNode;
      if(CopyNodeOnDrag && node != null)
      {
        DoDragDrop(GetXmlTreeNodeFormattedOuterXml(node), DragDropEffects.Copy);
      }
      base.OnItemDrag(e);
    }
  }
}
