/*
 * A Windows Forms user control wraps an XPathNavigatorTreeView, passing its font, colour, syntax
 * highlighting and error list through as properties, and adds a context menu to copy, expand and
 * collapse nodes. The Navigate overloads hand a file, XML text or downloaded text to the tree's
 * BeginOpen. When the tree raises LoadingFinished, the control moves to the UI thread, expands
 * every node and raises XmlLoadingFinished. Reload takes the formatted outer XML of the first root
 * node and opens it again as text. Defining DEBUG here keeps the Debug.WriteLine calls in the menu
 * handlers compiled in every build.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Net;

using XmlExplorer.TreeView;

namespace XmlBrowser
{
  public class XmlBrowser : UserControl
  {
    private IContainer components;
    /// <summary>
    /// The only child control; every Xml property and menu action works on this instance.
    /// </summary>
    private XPathNavigatorTreeView xPathNavigatorTreeView1;
    private ContextMenuStrip contextMenuStripNodes;
    private ToolStripMenuItem contextMenuStripNodesItemCopy;
    private ToolStripMenuItem contextMenuStripNodesItemCopyFormattedOuterXml;
    private ToolStripMenuItem contextMenuStripItemNodesExpandAll;
    private ToolStripMenuItem contextMenuStripItemNodesCollapeAll;
    
    [Category("XmlBrowser")]
    [Browsable(true)]
    [Description("SyntaxHighlighting for XmlBrowser")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool XmlUseSyntaxHighlighting
    {
    	get { return xPathNavigatorTreeView1.UseSyntaxHighlighting; }
    	set { xPathNavigatorTreeView1.UseSyntaxHighlighting = value; }
    }
    
    [Category("XmlBrowser")]
    [Browsable(false)]
    [Description("Errors for XmlBrowser")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public List<Error> XmlErrors
    {
    	get { return xPathNavigatorTreeView1.Errors; }
    }
    
    [Category("XmlBrowser")]
    [Browsable(true)]
    [Description("Xml text font of XmlBrowser")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Font XmlFont
    {
    	get { return xPathNavigatorTreeView1.Font; }
    	set { xPathNavigatorTreeView1.Font = value; }
    }
    
    [Category("XmlBrowser")]
    [Browsable(true)]
    [Description("Xml text color of XmlBrowser")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Color XmlForeColor
    {
    	get { return xPathNavigatorTreeView1.ForeColor; }
    	set { xPathNavigatorTreeView1.ForeColor = value; }
    }
    
    [Category("XmlBrowser")]
    [Browsable(false)]
    [Description("XmlTreeView of XmlBrowser")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public XPathNavigatorTreeView XmlTreeView
    {
    	get { return xPathNavigatorTreeView1; }
    }
    
    protected virtual void OnXmlLoadingFinished(EventArgs e)
    {
    	// Suspending layout lets the whole expansion finish before the control lays itself out
    	// again.
    	SuspendLayout();
    	xPathNavigatorTreeView1.ExpandAll();
    	ResumeLayout();
    	
    	// Copying the delegate to a local means a handler that unsubscribes after the null check
    	// cannot cause a null call.
    	EventHandler handler = XmlLoadingFinished;
    	if(handler != null)
      {
        handler(this, e);
      }
    }
    
    /// <summary>
    /// Invoke blocks the raising thread until the UI thread has run this method again, where
    /// InvokeRequired is false and OnXmlLoadingFinished runs.
    /// </summary>
    private void HandleXmlLoadingFinished(object sender, EventArgs e)
    {
      //WORKAROUND: Fix "Control accessed from wrong thread" issue.
      //ecpecially for expanding/collapsing a TreeView that
      //was changed in a background thread.
      if(InvokeRequired)
      {
        Invoke(new EventHandler(HandleXmlLoadingFinished), new object[] { sender, e });
      }
      else
      {
        OnXmlLoadingFinished(e);
      }
    }
    
    [Category("XmlBrowser")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public event EventHandler XmlLoadingFinished;
    
    public XmlBrowser()
    {
      InitializeComponent();
    }
    
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.xPathNavigatorTreeView1 = new XmlExplorer.TreeView.XPathNavigatorTreeView();
      this.contextMenuStripNodes = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.contextMenuStripNodesItemCopy = new System.Windows.Forms.ToolStripMenuItem();
      this.contextMenuStripNodesItemCopyFormattedOuterXml = new System.Windows.Forms.ToolStripMenuItem();
      this.contextMenuStripItemNodesExpandAll = new System.Windows.Forms.ToolStripMenuItem();
      this.contextMenuStripItemNodesCollapeAll = new System.Windows.Forms.ToolStripMenuItem();
      this.contextMenuStripNodes.SuspendLayout();
      this.SuspendLayout();
      // xPathNavigatorTreeView1
      this.xPathNavigatorTreeView1.ContextMenuStrip = this.contextMenuStripNodes;
      this.xPathNavigatorTreeView1.CopyNodeOnDrag = true;
      this.xPathNavigatorTreeView1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.xPathNavigatorTreeView1.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
      this.xPathNavigatorTreeView1.HideSelection = false;
      this.xPathNavigatorTreeView1.LabelEdit = true;
      this.xPathNavigatorTreeView1.Location = new System.Drawing.Point(0, 0);
      this.xPathNavigatorTreeView1.Name = "xPathNavigatorTreeView1";
      this.xPathNavigatorTreeView1.Size = new System.Drawing.Size(150, 150);
      this.xPathNavigatorTreeView1.TabIndex = 0;
      this.xPathNavigatorTreeView1.UseSyntaxHighlighting = true;
      // contextMenuStripNodes
      this.contextMenuStripNodes.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contextMenuStripNodesItemCopy,
            this.contextMenuStripNodesItemCopyFormattedOuterXml,
            this.contextMenuStripItemNodesExpandAll,
            this.contextMenuStripItemNodesCollapeAll});
      this.contextMenuStripNodes.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Table;
      this.contextMenuStripNodes.Name = "contextMenuStripNodes";
      this.contextMenuStripNodes.Size = new System.Drawing.Size(206, 114);
      this.contextMenuStripNodes.TabStop = true;
      // contextMenuStripNodesItemCopy
      this.contextMenuStripNodesItemCopy.Name = "contextMenuStripNodesItemCopy";
      this.contextMenuStripNodesItemCopy.Size = new System.Drawing.Size(205, 22);
      this.contextMenuStripNodesItemCopy.Text = "&Copy";
      this.contextMenuStripNodesItemCopy.Click += new System.EventHandler(this.contextMenuStripNodesItemCopy_Click);
      // contextMenuStripNodesItemCopyFormattedOuterXml
      this.contextMenuStripNodesItemCopyFormattedOuterXml.Name = "contextMenuStripNodesItemCopyFormattedOuterXml";
      this.contextMenuStripNodesItemCopyFormattedOuterXml.Size = new System.Drawing.Size(205, 22);
      this.contextMenuStripNodesItemCopyFormattedOuterXml.Text = "&Copy Formatted Outer XML";
      this.contextMenuStripNodesItemCopyFormattedOuterXml.Click += new System.EventHandler(this.contextMenuStripNodesItemCopyFormattedOuterXml_Click);
      // contextMenuStripItemNodesExpandAll
      this.contextMenuStripItemNodesExpandAll.Name = "contextMenuStripItemNodesExpandAll";
      this.contextMenuStripItemNodesExpandAll.Size = new System.Drawing.Size(205, 22);
      this.contextMenuStripItemNodesExpandAll.Text = "&Expand All";
      this.contextMenuStripItemNodesExpandAll.Click += new System.EventHandler(this.contextMenuStripItemNodesExpandAll_Click);
      // contextMenuStripItemNodesCollapeAll
      this.contextMenuStripItemNodesCollapeAll.Name = "contextMenuStripItemNodesCollapeAll";
      this.contextMenuStripItemNodesCollapeAll.Size = new System.Drawing.Size(205, 22);
      this.contextMenuStripItemNodesCollapeAll.Text = "Colla&pse All";
      this.contextMenuStripItemNodesCollapeAll.Click += new System.EventHandler(this.contextMenuStripItemNodesCollapeAll_Click);
      // XmlBrowser
      this.Controls.Add(this.xPathNavigatorTreeView1);
      this.xPathNavigatorTreeView1.LoadingFinished += new System.EventHandler(this.HandleXmlLoadingFinished);
      this.Name = "XmlBrowser";
      this.contextMenuStripNodes.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    
    #region Handlers
    
    /// <summary>
    /// Each menu handler catches every exception, writes it to the debug output and shows its full
    /// text, so a failed action never leaves the click event.
    /// </summary>
    void contextMenuStripNodesItemCopy_Click(object sender, EventArgs e)
    {
      try
      {
        xPathNavigatorTreeView1.CopyNodeText();
      }
      catch(Exception exc)
      {
        System.Diagnostics.Debug.WriteLine(exc);
        MessageBox.Show(this, exc.ToString());
      }
    }
    
    void contextMenuStripNodesItemCopyFormattedOuterXml_Click(object sender, EventArgs e)
    {
      try
      {
        xPathNavigatorTreeView1.CopyFormattedOuterXml();
      }
      catch(Exception exc)
      {
        System.Diagnostics.Debug.WriteLine(exc);
        MessageBox.Show(this, exc.ToString());
      }
    }
    
    void contextMenuStripItemNodesExpandAll_Click(object sender, EventArgs e)
    {
      try
      {
        xPathNavigatorTreeView1.ExpandAll();
      }
      catch(Exception exc)
      {
        System.Diagnostics.Debug.WriteLine(exc);
        MessageBox.Show(this, exc.ToString());
      }
    }
    
    void contextMenuStripItemNodesCollapeAll_Click(object sender, EventArgs e)
    {
      try
      {
        xPathNavigatorTreeView1.CollapseAll();
      }
      catch(Exception exc)
      {
        System.Diagnostics.Debug.WriteLine(exc);
        MessageBox.Show(this, exc.ToString());
      }
    }
    
    #endregion
    
    public void Navigate(FileInfo fileName)
    {
    	// To act after the document has loaded, subscribe to XmlLoadingFinished, which follows the
    	// tree's LoadingFinished.
    	xPathNavigatorTreeView1.BeginOpen(fileName);
    }
    
    public void Navigate(string xmlText)
    {
      xPathNavigatorTreeView1.BeginOpen(xmlText);
    }
    
    public void Navigate(Uri url, IWebProxy proxy)
    {
      using(WebClient webClient = new WebClient())
      {
        webClient.Proxy = proxy;
        // The download blocks the calling thread, and network errors reach the caller before the
        // view is changed. Only the text is passed on, and the WebClient is disposed afterwards.
        string xmlText = webClient.DownloadString(url);
        Navigate(xmlText);
      }
    }
    
    public string GetNodeFormattedOuterXml(TreeNode treeNode)
    {
    	// A null node gives an empty string, as GetRootNode returns null for an empty tree.
    	if(treeNode == null) {
    		return string.Empty;
    	}
    	
    	// The as-cast gives null for a node of any other TreeNode type, and that null is passed on
    	// unchanged.
    	XPathNavigatorTreeNode xmlTreeNode = treeNode as XPathNavigatorTreeNode;
      return xPathNavigatorTreeView1.GetXmlTreeNodeFormattedOuterXml(xmlTreeNode);
    }
    
    public TreeNode GetRootNode()
    {
      // Only the first top-level node is returned; any further top-level nodes are ignored.
      return this.xPathNavigatorTreeView1.Nodes.Count > 0 ? this.xPathNavigatorTreeView1.Nodes[0] : null;
    }
    
    public void Reload()
    {
    	// For an empty tree, rootNode is null, xmlString is empty, and Navigate is called with an
    	// empty string.
    	TreeNode rootNode = GetRootNode();
    	string xmlString = GetNodeFormattedOuterXml(rootNode);

    	Navigate(xmlString);
    }
  }
}
