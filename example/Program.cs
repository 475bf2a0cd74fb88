/*
 * Hosts an XmlBrowser that fills a form and loads the first command-line argument once the form is
 * shown. It puts the error count and first error message in the title after each load, and F5
 * calls Reload.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Example
{
  /// <summary>
  /// Shows its one argument (an http or https address, a file, or XML text) in an XmlBrowser;
  /// F5 reloads.
  /// </summary>
  static class Program
  {
    [STAThread]
    static void Main(string[] args)
    {
      // With no argument the target is empty. That is neither an http prefix nor an existing file,
      // so it goes to Navigate as XML text.
      string target = args.Length > 0 ? args[0] : string.Empty;
      Form form = new Form();
      XmlBrowser.XmlBrowser browser = new XmlBrowser.XmlBrowser();
      browser.Dock = DockStyle.Fill;
      form.Controls.Add(browser);
      // KeyPreview lets the form see F5 before the focused browser control does.
      form.KeyPreview = true;
      form.KeyDown += (sender, e) => { if(e.KeyCode == Keys.F5) browser.Reload(); };
      browser.XmlLoadingFinished += (sender, e) =>
      {
        // For example, two errors give "2 error(s): " plus the first message, and a clean load
        // gives "0 error(s)".
        form.Text = browser.XmlErrors.Count + " error(s)"
          + (browser.XmlErrors.Count > 0 ? ": " + browser.XmlErrors[0].Message : string.Empty);
      };
      form.Shown += (sender, e) =>
      {
        try
        {
          if(target.StartsWith("http://") || target.StartsWith("https://"))
          {
            browser.Navigate(new Uri(target), null);
          }
          else if(File.Exists(target))
          {
            browser.Navigate(new FileInfo(target));
          }
          else
          {
            browser.Navigate(target);
          }
        }
        catch(WebException exc)
        {
          MessageBox.Show(form, exc.Message);
        }
      };
      Application.Run(form);
    }
  }
}
