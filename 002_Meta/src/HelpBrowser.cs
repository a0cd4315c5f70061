using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Meta
{
/// <summary>
/// A window showing a help page as text. A name that is not a full path is looked for in the
/// installation's Help folder.
/// </summary>
public class HelpBrowser : Form
  {
  public HelpBrowser(string url)
    {
    string path = Path.IsPathRooted(url) ? url : Installation.HelpFilePath(url);
    TextBox page = new TextBox();
    page.Multiline = true;
    page.ReadOnly = true;
    page.ScrollBars = ScrollBars.Vertical;
    page.Dock = DockStyle.Fill;
    page.Font = new Font(FontFamily.GenericSansSerif, 10);
    page.Text = File.Exists(path) ? PageText(File.ReadAllText(path)) : "Can't find the help page " + path;
    Controls.Add(page);
    Text = "Help: " + Path.GetFileNameWithoutExtension(path);
    Size = new Size(600, 500);
    }

  /// <summary>
  /// The text of an HTML page: line breaks for paragraphs, list items and headings, no tags.
  /// </summary>
  static string PageText(string html)
    {
    string text = Regex.Replace(html, @"<(head|script|style)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
    text = Regex.Replace(text, @"\s+", " ");
    text = Regex.Replace(text, @"<(br|p|li|h\d|pre|tr)[^>]*>", "\r\n", RegexOptions.IgnoreCase);
    return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")).Trim();
    }
  }
}
