/*
 * Tests for a PDF-to-HTML converter, used both through static PDF2HTML calls and through
 * PDF2HTML.Document instances, reading pages.pdf and secret.pdf from a data folder beside the test
 * binaries. They check the text and layout of the HTML output, page selection, templates,
 * passwords, and the error code inside each IXRORIO.Exception. Documents go through open, optional
 * page selection, Convert, then Close, and any call on a released document fails with
 * ItemtNotFound.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;
using ErrorCode = IXRORIO.Exception.ErrorCode;

/// <summary>
/// One class, so the tests run one at a time: UnInitialize closes every open document.
/// </summary>
public class PDF2HTMLTests
{
  private static readonly string data = Path.Combine(AppContext.BaseDirectory, "data");
  private static readonly string pages = Path.Combine(data, "pages.pdf");

  [Fact]
  public void InitializeRefusesLicenceCode()
  {
    IXRORIO.Exception e = Assert.Throws<IXRORIO.Exception>(() => PDF2HTML.Initialize("ABCD-1234"));
    Assert.Equal(ErrorCode.LMLInvalidPIN, e.GetErrorCode());
  }

  [Fact]
  public void ConvertWritesWholeFileInPageOrder()
  {
    string output = Path.GetTempFileName();
    PDF2HTML.Convert(pages, output, PDF2HTML.Formatting.Regular);

    string html = File.ReadAllText(output);
    int first = html.IndexOf("First page alpha");
    // The expected text uses HTML entities, so the converter must escape the ampersand and the
    // less-than sign in page text.
    int second = html.IndexOf("Second page: fish &amp; chips &lt; 5");
    int third = html.IndexOf("Third page omega");
    // Since first is at least 0 and each later index is larger, a missing string (IndexOf gives
    // -1) fails the check; the html argument puts the output into the failure message.
    Assert.True(first >= 0 && first < second && second < third, html);
  }

  [Fact]
  public void DocumentConvertsSelectedPages()
  {
    string output = Path.GetTempFileName();
    PDF2HTML.Document document = new PDF2HTML.Document(pages);
    Assert.Equal(3u, document.GetPagesNum());

    // Selections add up: page 3 and then range 1..1 yield pages 1 and 3, and the regex shows they
    // are written in page order, not in the order they were selected.
    document.SelectPage(3);
    document.SelectPageRange(1, 1);
    document.Convert(output, PDF2HTML.Formatting.Gallery);
    string html = File.ReadAllText(output);
    Assert.Matches("(?s)<div class=\"gallery\">\\s*<figure><figcaption>Page 1</figcaption>\\s*<p>First page alpha</p>\\s*</figure>\\s*"
      + "<figure><figcaption>Page 3</figcaption>\\s*<p>Third page omega</p>", html);
    Assert.DoesNotContain("Second page", html);

    // Clearing the selection makes the next Convert write all three pages again.
    document.RemoveSelection();
    document.Convert(output, PDF2HTML.Formatting.Regular);
    html = File.ReadAllText(output);
    Assert.Contains("First page", html);
    Assert.Contains("Second page", html);
    Assert.Contains("Third page", html);
    document.Close();
  }

  [Fact]
  public void PasswordAndTemplate()
  {
    string secret = Path.Combine(data, "secret.pdf");
    string template = Path.GetTempFileName();
    string output = Path.GetTempFileName();
    File.WriteAllText(template, "<html><body><h1>Header</h1>\n</body></html>\n");

    PDF2HTML.Document document = new PDF2HTML.Document(secret, template, "secret");
    document.Convert(output, PDF2HTML.Formatting.Regular);
    document.Close();
    // The converted pages land after the template's heading and before its closing body tag.
    Assert.Matches("(?s)^<html><body><h1>Header</h1>\\s*<div class=\"page\">.*Third page omega.*</div>\\s*</body></html>\\s*$", File.ReadAllText(output));

    IXRORIO.Exception e = Assert.Throws<IXRORIO.Exception>(() => new PDF2HTML.Document(secret, "", "wrong"));
    Assert.Equal(ErrorCode.PDLPDFWrongPassword, e.GetErrorCode());
  }

  [Fact]
  public void CloseReleasesDocumentOnce()
  {
    PDF2HTML.Document document = new PDF2HTML.Document(pages);
    document.Close();
    // A second Close on a released document does not throw; only later queries like GetPagesNum
    // report ItemtNotFound.
    document.Close();

    IXRORIO.Exception e = Assert.Throws<IXRORIO.Exception>(() => document.GetPagesNum());
    Assert.Equal(ErrorCode.ItemtNotFound, e.GetErrorCode());
  }

  [Fact]
  public void UnInitializeReleasesOpenDocuments()
  {
    PDF2HTML.Document document = new PDF2HTML.Document(pages);
    PDF2HTML.UnInitialize();

    IXRORIO.Exception e = Assert.Throws<IXRORIO.Exception>(() => document.Close());
    Assert.Equal(ErrorCode.ItemtNotFound, e.GetErrorCode());
    // The first Close after UnInitialize throws, and this second one returns quietly.
    document.Close();

    // A document left open and finalized after UnInitialize must not bring the process down.
    OpenAndDrop();
    PDF2HTML.UnInitialize();
    // Forcing collection and finalization of the dropped document after UnInitialize checks that
    // its finalizer tolerates an already released handle.
    GC.Collect();
    GC.WaitForPendingFinalizers();
  }

  /// <summary>
  /// NoInlining keeps the new Document out of the caller's frame, so nothing in the test method
  /// holds it alive when GC.Collect runs.
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  private static void OpenAndDrop()
  {
    new PDF2HTML.Document(pages);
  }

  [Fact]
  public void ErrorsCarryTheirCodes()
  {
    IXRORIO.Exception e = Assert.Throws<IXRORIO.Exception>(() => new PDF2HTML.Document(Path.Combine(data, "missing.pdf")));
    Assert.Equal(ErrorCode.PDLFileOpen, e.GetErrorCode());

    PDF2HTML.Document document = new PDF2HTML.Document(pages);
    try
    {
      // pages.pdf has three pages, so page 4 is out of range, while a range whose start exceeds
      // its end is a parameter error.
      e = Assert.Throws<IXRORIO.Exception>(() => document.SelectPage(4));
      Assert.Equal(ErrorCode.PCVOutOfRange, e.GetErrorCode());
      e = Assert.Throws<IXRORIO.Exception>(() => document.SelectPageRange(2, 1));
      Assert.Equal(ErrorCode.WrongParam, e.GetErrorCode());
      e = Assert.Throws<IXRORIO.Exception>(() => document.Convert(Path.GetTempFileName(), (PDF2HTML.Formatting)3));
      Assert.Equal(ErrorCode.WrongParam, e.GetErrorCode());
    }
    finally
    {
      document.Close();
    }
  }
}
