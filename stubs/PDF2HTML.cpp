// Stand-in for the native PDF2HTML library that the C# wrapper calls through DllImport: it reads
// PDFs with poppler and writes each page's text as HTML. It holds no licence and refuses every code.
#include <poppler-document.h>
#include <poppler-page.h>
#include <cstdint>
#include <fstream>
#include <map>
#include <memory>
#include <set>
#include <sstream>
#include <string>

namespace
{
  // Numbers of IXRORIO.Exception.ErrorCode.
  enum : uint32_t
  {
    WrongParam = 2, UnrecognizedFileType = 5, ItemtNotFound = 6, LMLInvalidPIN = 2007, PCVOutOfRange = 3004,
    PCVExternalResourceNotFound = 3012, PCVFileCreate = 3022, PDLPDFWrongPassword = 4026, PDLFileOpen = 4037
  };

  struct Document
  {
    std::unique_ptr<poppler::document> pdf;
    std::string templatePath;
    std::set<int> selection;
  };

  std::map<uint32_t, Document> documents;
  uint32_t lastID = 0;

  // UTF-16 (as LPWStr is marshalled) to UTF-8; null is empty.
  std::string utf8(const char16_t* s)
  {
    std::string out;
    for (; s && *s; s++)
    {
      uint32_t c = *s;
      if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
        c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
      if (c < 0x80)
        out += char(c);
      else if (c < 0x800)
        out += {char(0xC0 | c >> 6), char(0x80 | (c & 0x3F))};
      else if (c < 0x10000)
        out += {char(0xE0 | c >> 12), char(0x80 | (c >> 6 & 0x3F)), char(0x80 | (c & 0x3F))};
      else
        out += {char(0xF0 | c >> 18), char(0x80 | (c >> 12 & 0x3F)), char(0x80 | (c >> 6 & 0x3F)), char(0x80 | (c & 0x3F))};
    }
    return out;
  }

  Document* find(uint32_t docID)
  {
    auto it = documents.find(docID);
    return it == documents.end() ? nullptr : &it->second;
  }

  uint32_t open(const std::string& inFilePath, const std::string& templatePath, const char* password, uint32_t* docID)
  {
    if (!std::ifstream(inFilePath))
      return PDLFileOpen;
    std::string pw = password ? password : "";
    std::unique_ptr<poppler::document> pdf(poppler::document::load_from_file(inFilePath, pw, pw));
    if (!pdf)
      return UnrecognizedFileType;
    if (pdf->is_locked())
      return PDLPDFWrongPassword;
    *docID = ++lastID;
    documents[*docID] = Document{std::move(pdf), templatePath, {}};
    return 0;
  }

  std::string paragraphs(poppler::page& page)
  {
    poppler::byte_array bytes = page.text().to_utf8();
    std::istringstream lines(std::string(bytes.begin(), bytes.end()));
    std::string html;
    for (std::string line; std::getline(lines, line);)
    {
      line.erase(line.find_last_not_of(" \t\r\f") + 1);
      if (line.empty())
        continue;
      html += "<p>";
      for (char c : line)
        html += c == '&' ? "&amp;" : c == '<' ? "&lt;" : c == '>' ? "&gt;" : std::string(1, c);
      html += "</p>\n";
    }
    return html;
  }

  uint32_t convert(Document& doc, const std::string& outFilePath, uint8_t formatting, std::string templatePath)
  {
    if (formatting != 1 && formatting != 2)
      return WrongParam;
    if (templatePath.empty())
      templatePath = doc.templatePath;
    std::string frame = "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"></head><body>\n</body></html>\n";
    if (!templatePath.empty())
    {
      std::ifstream in(templatePath);
      if (!in)
        return PCVExternalResourceNotFound;
      std::stringstream text;
      text << in.rdbuf();
      frame = text.str();
    }

    std::set<int> pages = doc.selection;
    if (pages.empty())
      for (int n = 1; n <= doc.pdf->pages(); n++)
        pages.insert(n);
    std::string body = formatting == 2 ? "<div class=\"gallery\">\n" : "";
    for (int n : pages)
    {
      std::unique_ptr<poppler::page> page(doc.pdf->create_page(n - 1));
      std::string text = page ? paragraphs(*page) : "";
      if (formatting == 2)
        body += "<figure><figcaption>Page " + std::to_string(n) + "</figcaption>\n" + text + "</figure>\n";
      else
        body += "<div class=\"page\">\n" + text + "</div>\n";
    }
    if (formatting == 2)
      body += "</div>\n";
    size_t end = frame.rfind("</body>");
    frame.insert(end == std::string::npos ? frame.size() : end, body);

    std::ofstream out(outFilePath);
    if (!out)
      return PCVFileCreate;
    out << frame;
    return 0;
  }
}

extern "C"
{
  uint32_t PDF2HTMLInitialize(const char*)
  {
    return LMLInvalidPIN;
  }

  uint32_t PDF2HTML(const char16_t* inFilePath, const char16_t* outFilePath, uint8_t formatting, const char16_t* templateFilePath, const char* password)
  {
    uint32_t docID = 0;
    uint32_t error = open(utf8(inFilePath), utf8(templateFilePath), password, &docID);
    if (error == 0)
    {
      error = convert(documents[docID], utf8(outFilePath), formatting, "");
      documents.erase(docID);
    }
    return error;
  }

  uint32_t PDF2HTMLOpen(const char16_t* inFilePath, uint32_t* docID, const char16_t* templateFilePath, const char* password)
  {
    return open(utf8(inFilePath), utf8(templateFilePath), password, docID);
  }

  uint32_t PDF2HTMLGetPagesNum(uint32_t docID, uint32_t* pagesNum)
  {
    Document* doc = find(docID);
    if (!doc)
      return ItemtNotFound;
    *pagesNum = doc->pdf->pages();
    return 0;
  }

  uint32_t PDF2HTMLSelectPageRange(uint32_t docID, uint32_t firstPageNo, uint32_t lastPageNo)
  {
    Document* doc = find(docID);
    if (!doc)
      return ItemtNotFound;
    uint32_t count = doc->pdf->pages();
    if (firstPageNo < 1 || firstPageNo > count || lastPageNo < 1 || lastPageNo > count)
      return PCVOutOfRange;
    if (firstPageNo > lastPageNo)
      return WrongParam;
    for (uint32_t n = firstPageNo; n <= lastPageNo; n++)
      doc->selection.insert(n);
    return 0;
  }

  uint32_t PDF2HTMLSelectPage(uint32_t docID, uint32_t pageNo)
  {
    return PDF2HTMLSelectPageRange(docID, pageNo, pageNo);
  }

  uint32_t PDF2HTMLRemoveSelection(uint32_t docID)
  {
    Document* doc = find(docID);
    if (!doc)
      return ItemtNotFound;
    doc->selection.clear();
    return 0;
  }

  uint32_t PDF2HTMLConvert(uint32_t docID, const char16_t* outFilePath, uint8_t formatting, const char16_t* templateFilePath)
  {
    Document* doc = find(docID);
    return doc ? convert(*doc, utf8(outFilePath), formatting, utf8(templateFilePath)) : ItemtNotFound;
  }

  uint32_t PDF2HTMLClose(uint32_t docID)
  {
    return documents.erase(docID) ? 0 : ItemtNotFound;
  }

  void PDF2HTMLUnInitialize()
  {
    documents.clear();
  }
}
