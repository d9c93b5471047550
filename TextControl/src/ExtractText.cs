/*
 * Pulls plain text out of Word, Excel, PowerPoint and PDF files, choosing an extractor from the
 * file extension. The Office formats are opened read-only through the Open XML SDK, and PDFs
 * through PdfPig. Each extractor builds one string with its own layout of line breaks, tabs and
 * headings. GetText throws ArgumentNullException for a null or empty path and returns null for any
 * other extension.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Avalonia.Input;
using DocumentFormat.OpenXml.Packaging;
using UglyToad.PdfPig;

namespace TextControl;

public class ExtractText {
  public static string? GetText(string filePath) {
    if (string.IsNullOrEmpty(filePath)) {
      throw new ArgumentNullException(nameof(filePath));
    }
    // Lowercasing lets "Report.PDF" match the ".pdf" case.
    string extension = Path.GetExtension(filePath).ToLower();
    string? text = null;
    switch (extension) {
      case ".docx":
        text = GetTextFromDocx(filePath);
        break;
      case ".xlsx":
        text = GetTextFromExcel(filePath);
        break;
      case ".pptx":
        text = GetTextFromPpt(filePath);
        break;
      case ".pdf":
        text = GetTextFromPdf(filePath);
        break;
      // Unlisted extensions leave text as null.
      default:
        break;
    }
    return text;
  }

  public static string GetTextFromDocx(string filePath) {
    var text = new StringBuilder();
    using (WordprocessingDocument doc = WordprocessingDocument.Open(filePath, false)) {
      var body = doc.MainDocumentPart?.Document.Body;
      if (body != null) {
        // Only paragraphs that are direct children of the body are read. Runs inside a paragraph
        // are joined with no separator, and each paragraph ends with a newline.
        foreach (var paragraph in body.Elements<DocumentFormat.OpenXml.Wordprocessing.Paragraph>()) {
          foreach (var run in paragraph.Descendants<DocumentFormat.OpenXml.Wordprocessing.Text>()) {
            text.Append(run.Text);
          }
          text.AppendLine();
        }
      }
    }
    return text.ToString();
  }

  public static string GetTextFromExcel(string filePath) {
    var text = new StringBuilder();
    using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(filePath, false)) {
      var workbookPart = spreadsheetDocument?.WorkbookPart;
      var sharedStringPart = workbookPart?.SharedStringTablePart;
      // With no shared string table, workbook part or sheet list, the result is an empty string.
      if (sharedStringPart == null || workbookPart == null || workbookPart.Workbook.Sheets == null) {
        return "";
      }
      foreach (var sheetelement in workbookPart.Workbook.Sheets) {
        var sheet = sheetelement as DocumentFormat.OpenXml.Spreadsheet.Sheet;
        if (sheet != null && sheet.Id != null) {
          // The sheet's Id is a relationship id that resolves to its WorksheetPart.
          var worksheet = ((WorksheetPart)workbookPart.GetPartById(sheet.Id)).Worksheet;
          if (worksheet != null) {
            var sheetData = worksheet.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.SheetData>();
            if (sheetData != null) {
              // Each sheet starts with a name heading and a blank line.
              text.AppendLine($"Sheet：{sheet.Name}").AppendLine();
              foreach (var row in sheetData.Elements<DocumentFormat.OpenXml.Spreadsheet.Row>()) {
                foreach (var cell in row.Elements<DocumentFormat.OpenXml.Spreadsheet.Cell>()) {
                  string cellValue = "";
                  // A shared-string cell stores an index into the shared string table, so the
                  // value "3" selects the fourth item; other cells use their cached value, or their
                  // inner text when they have none.
                  if (cell.DataType != null && cell.DataType == DocumentFormat.OpenXml.Spreadsheet.CellValues.SharedString) {
                    // A non-numeric value makes int.Parse throw, and an index past the table's end
                    // makes ElementAt throw.
                    int index = int.Parse(cell.InnerText);
                    cellValue = sharedStringPart.SharedStringTable.Elements().ElementAt(index).InnerText;
                  }
                  else {
                    cellValue = cell.CellValue?.Text ?? cell.InnerText;
                  }
                  // Every cell is followed by a tab, every row by a newline, and every sheet by a
                  // blank line.
                  text.Append(cellValue).Append("\t");
                }
                text.AppendLine();
              }
              text.AppendLine();
            }
          }
        }
      }
    }
    return text.ToString();
  }

  public static string GetTextFromPpt(string filePath) {
    var text = new StringBuilder();
    using (PresentationDocument presentationDocument = PresentationDocument.Open(filePath, false)) {
      if (presentationDocument == null) {
        return "";
      }
      var presentationPart = presentationDocument.PresentationPart;
      var slideIdList = presentationPart?.Presentation?.SlideIdList;
      if (slideIdList != null) {
        // Slides are numbered from 1 in SlideIdList order, counting only entries that have a
        // relationship id.
        int slideIndex = 1;
        foreach (var slideId in slideIdList.Elements<DocumentFormat.OpenXml.Presentation.SlideId>()) {
          if (slideId != null && slideId.RelationshipId != null) {
            var slidePart = (SlidePart)presentationPart.GetPartById(slideId.RelationshipId);
            text.AppendLine($"Slide: {slideIndex}:");
            foreach (var textElement in slidePart.Slide.Descendants<DocumentFormat.OpenXml.Drawing.Text>()) {
              // Whitespace-only text elements are skipped, and each kept element goes on its own
              // line.
              if (!string.IsNullOrWhiteSpace(textElement.Text)) {
                text.AppendLine(textElement.Text);
              }
            }
            text.AppendLine();
            slideIndex++;
          }
        }
      }
    }
    return text.ToString();
  }

  public static string GetTextFromPdf(string filePath) {
    var text = new StringBuilder();
    using (PdfDocument document = PdfDocument.Open(filePath)) {
      // PdfPig numbers pages from 1, so the loop runs from 1 to NumberOfPages inclusive and
      // appends each page's text with a newline.
      for (int i = 1; i <= document.NumberOfPages; i++) {
        var page = document.GetPage(i);
        text.AppendLine(page.Text);
      }
    }
    return text.ToString();
  }
}
