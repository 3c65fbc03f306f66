/*
 * Opens a PDF through the PDF2HTML wrapper, prints its page count and converts it to HTML,
 * returning 0 on success.
 */
using System;

/// <summary>
/// Example &lt;input.pdf&gt; &lt;output.html&gt; [licence code]: converts a PDF to HTML through the wrapper.
/// </summary>
public static class Program
{
  public static int Main(string[] args)
  {
    if (args.Length < 2)
    {
      Console.Error.WriteLine("usage: Example <input.pdf> <output.html> [licence code]");
      // Exit code 2 marks bad usage, apart from 1 for conversion errors.
      return 2;
    }
    try
    {
      if (args.Length > 2)
        PDF2HTML.Initialize(args[2]);
      PDF2HTML.Document document = new PDF2HTML.Document(args[0]);
      Console.WriteLine("Pages: " + document.GetPagesNum());
      document.Convert(args[1], PDF2HTML.Formatting.Regular);
      document.Close();
      PDF2HTML.UnInitialize();
      return 0;
    }
    catch (IXRORIO.Exception e)
    {
      // On this path Close and UnInitialize are not called.
      Console.Error.WriteLine("Error: " + e.GetErrorCode());
      return 1;
    }
  }
}
