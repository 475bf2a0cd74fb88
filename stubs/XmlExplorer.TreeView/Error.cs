// Stand-in for the XmlExplorer.TreeView library, which no registry serves.
namespace XmlExplorer.TreeView
{
  /// <summary>
  /// A failure met while loading a document.
  /// </summary>
  public class Error
  {
    public Error(string message)
    {
      Message = message;
    }

    public string Message { get; private set; }
  }
}
