/*
 * Tests an XmlBrowser placed in a shown form. Each test loads through Load, which pumps messages
 * until XmlLoadingFinished fires or ten seconds pass. The test then checks tree labels, errors,
 * the context menu, the clipboard, reload and drawing. Load's handler sets the shared
 * expandedWhenFinished flag, so AssertShowsXml only means something after a Load. xUnit makes a
 * new instance per test, so every test gets and disposes its own form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
  /// <summary>
  /// Drives an XmlBrowser in a shown Form, as a host does.
  /// </summary>
  public class XmlBrowserTests : IDisposable
  {
    const string Xml = "<root><item id=\"1\">a</item><!--c--></root>";
    /// <summary>
    /// This is Xml laid out with a two-space indent and "\n" line breaks, as the copy and
    /// GetNodeFormattedOuterXml paths are expected to return it.
    /// </summary>
    const string FormattedXml = "<root>\n  <item id=\"1\">a</item>\n  <!--c-->\n</root>";
    readonly Form form = new Form();
    readonly XmlBrowser.XmlBrowser browser = new XmlBrowser.XmlBrowser { Dock = DockStyle.Fill };
    /// <summary>
    /// Records whether the whole tree was already expanded at the moment the load finished, not at
    /// some later point.
    /// </summary>
    bool expandedWhenFinished;

    public XmlBrowserTests()
    {
      form.Controls.Add(browser);
      // Showing the form creates the controls' window handles, as in a running host.
      form.Show();
    }

    public void Dispose()
    {
      form.Dispose();
    }

    void Load(Action navigate)
    {
      bool finished = false;
      // The tree is read inside the handler, so expansion is captured exactly when the event is
      // raised.
      EventHandler handler = (sender, e) =>
      {
        finished = true;
        expandedWhenFinished = Expanded(browser.XmlTreeView.Nodes);
      };
      browser.XmlLoadingFinished += handler;
      navigate();
      // DoEvents keeps this UI thread handling messages while waiting, so work the load marshals
      // back onto it can run. The limit turns a hang into a failed Assert.True.
      DateTime limit = DateTime.Now.AddSeconds(10);
      while(!finished && DateTime.Now < limit)
      {
        Application.DoEvents();
      }
      // Removing the handler stops it from overwriting expandedWhenFinished during a later Load in
      // the same test.
      browser.XmlLoadingFinished -= handler;
      Assert.True(finished);
    }

    static bool Expanded(TreeNodeCollection nodes)
    {
      // True when every node that has children is expanded, checked recursively; an empty
      // collection gives true. A collapsed root with one child gives false.
      return nodes.Cast<TreeNode>().All(node => (node.Nodes.Count == 0 || node.IsExpanded) && Expanded(node.Nodes));
    }

    static IEnumerable<string> Labels(TreeNodeCollection nodes)
    {
      // Depth-first, each parent before its children, with one leading space per Level, where
      // top-level nodes are level 0.
      return nodes.Cast<TreeNode>().SelectMany(node => new[] { new string(' ', node.Level) + node.Text }.Concat(Labels(node.Nodes)));
    }

    void AssertShowsXml()
    {
      Assert.Empty(browser.XmlErrors);
      Assert.True(expandedWhenFinished);
      Assert.Equal(new[] { "<root>", " <item id=\"1\">", "  a", " <!--c-->" }, Labels(browser.XmlTreeView.Nodes));
    }

    [Fact]
    public void NavigateText()
    {
      Load(() => browser.Navigate(Xml));
      AssertShowsXml();
    }

    [Fact]
    public void NavigateFile()
    {
      string path = Path.GetTempFileName();
      File.WriteAllText(path, Xml);
      Load(() => browser.Navigate(new FileInfo(path)));
      // The file is removed once loading has finished; the checks that follow read only the tree
      // and the error list.
      File.Delete(path);
      AssertShowsXml();
    }

    [Fact]
    public void NavigateUriAndNetworkFailure()
    {
      // Port 0 makes the system pick a free loopback port. The listener is stopped at once so
      // HttpListener can bind that port.
      TcpListener free = new TcpListener(IPAddress.Loopback, 0);
      free.Start();
      Uri url = new Uri("http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/");
      free.Stop();
      using(HttpListener server = new HttpListener())
      {
        server.Prefixes.Add(url.ToString());
        server.Start();
        // Answers only the first request with Xml. The server is disposed when the using ends, so
        // the second Navigate finds nothing listening.
        server.GetContextAsync().ContinueWith(task =>
        {
          byte[] body = Encoding.UTF8.GetBytes(Xml);
          task.Result.Response.OutputStream.Write(body, 0, body.Length);
          task.Result.Response.Close();
        });
        Load(() => browser.Navigate(url, null));
      }
      AssertShowsXml();
      // A network failure is expected to throw synchronously from Navigate rather than to land in
      // XmlErrors.
      Assert.Throws<WebException>(() => browser.Navigate(url, null));
    }

    [Fact]
    public void LoadErrorsLeaveTheTreeEmpty()
    {
      // A good load fills the tree first, so an empty tree after the malformed text shows that a
      // failed load removes earlier nodes. One error each time shows errors are not carried over
      // between loads.
      Load(() => browser.Navigate(Xml));
      Load(() => browser.Navigate("<root>"));
      Assert.Single(browser.XmlErrors);
      Assert.Empty(browser.XmlTreeView.Nodes);
      Load(() => browser.Navigate(new FileInfo("missing.xml")));
      Assert.Single(browser.XmlErrors);
      Assert.Empty(browser.XmlTreeView.Nodes);
    }

    [Fact]
    public void ContextMenuCopiesExpandsAndCollapses()
    {
      Load(() => browser.Navigate(Xml));
      // Menu order as used here: 0 copies the node text, 1 copies formatted outer XML, 2 expands
      // all, 3 collapses. Collapsing first means expand-all is checked from a collapsed state.
      ToolStripItemCollection items = browser.XmlTreeView.ContextMenuStrip.Items;
      browser.XmlTreeView.SelectedNode = browser.GetRootNode().Nodes[0];
      items[0].PerformClick();
      Assert.Equal("<item id=\"1\">", Clipboard.GetText());
      browser.XmlTreeView.SelectedNode = browser.GetRootNode();
      items[1].PerformClick();
      Assert.Equal(FormattedXml, Clipboard.GetText());
      items[3].PerformClick();
      Assert.False(browser.GetRootNode().IsExpanded);
      items[2].PerformClick();
      Assert.True(Expanded(browser.XmlTreeView.Nodes));
    }

    [Fact]
    public void GetNodeFormattedOuterXml()
    {
      Load(() => browser.Navigate(Xml));
      Assert.Equal(FormattedXml, browser.GetNodeFormattedOuterXml(browser.GetRootNode()));
      Assert.Equal(string.Empty, browser.GetNodeFormattedOuterXml(null));
      // A plain TreeNode not built from the document gives an empty string, the same as null.
      Assert.Equal(string.Empty, browser.GetNodeFormattedOuterXml(new TreeNode("x")));
    }

    [Fact]
    public void ReloadKeepsADocumentTallerThanTheView()
    {
      // 150 child elements make the tree taller than the view. Reload must still give all 150
      // children back.
      Load(() => browser.Navigate("<root>" + string.Concat(Enumerable.Repeat("<item/>", 150)) + "</root>"));
      Assert.Equal("<root>", browser.GetRootNode().Text);
      Load(() => browser.Reload());
      Assert.Equal(150, browser.GetRootNode().Nodes.Count);
    }

    [Fact]
    public void SyntaxHighlightingColoursElements()
    {
      Load(() => browser.Navigate(Xml));
      // No property is set before this check, so highlighting is expected to be on by default.
      Assert.True(ShowsBlue());
      browser.XmlUseSyntaxHighlighting = false;
      Assert.False(ShowsBlue());
    }

    bool ShowsBlue()
    {
      using(Bitmap bitmap = new Bitmap(browser.Width, browser.Height))
      {
        browser.XmlTreeView.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
        for(int x = 0; x < bitmap.Width; x++)
        {
          for(int y = 0; y < bitmap.Height; y++)
          {
            Color pixel = bitmap.GetPixel(x, y);
            // Color.Blue is (0, 0, 255) and passes. Black text and a white background fail because
            // blue is low or red and green are high.
            if(pixel.B > 200 && pixel.R < 80 && pixel.G < 80)
            {
              return true;
            }
          }
        }
        return false;
      }
    }
  }
}
