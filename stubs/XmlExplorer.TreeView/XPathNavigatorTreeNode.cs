// Stand-in for the XmlExplorer.TreeView library, which no registry serves.
using System.Windows.Forms;
using System.Xml.XPath;

namespace XmlExplorer.TreeView
{
  /// <summary>
  /// A tree node for one element, text, comment or processing instruction.
  /// </summary>
  public class XPathNavigatorTreeNode : TreeNode
  {
    public XPathNavigatorTreeNode(XPathNavigator navigator)
    {
      Navigator = navigator;
      if(navigator.NodeType == XPathNodeType.Element)
      {
        string label = "<" + navigator.Name;
        XPathNavigator attribute = navigator.Clone();
        for(bool more = attribute.MoveToFirstAttribute(); more; more = attribute.MoveToNextAttribute())
        {
          label += " " + attribute.Name + "=\"" + attribute.Value + "\"";
        }
        Text = label + ">";
      }
      else
      {
        Text = navigator.NodeType == XPathNodeType.Text ? navigator.Value : navigator.OuterXml;
      }
    }

    public XPathNavigator Navigator { get; private set; }
  }
}
