/*
 * Renders a one-page recovery-key PDF with PdfSharp and saves it to the given path.
 * GenerateRecoveryKeyPdf lays out text, boxes and embedded images at fixed point coordinates
 * measured from the top-left of the page. It takes labels from the translation resources and only
 * the key, the email and the target path from the caller. The brushes and two fonts are created
 * once per instance and shared by the drawing calls, and DrawImage turns embedded image bytes into
 * page images.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Resources.Pictures;
using EvriLix.Shared.Contracts;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;

namespace EvriLix.Shared.Services;

[ExcludeFromCodeCoverage(Justification = "Simple creation of PDF document using the given data, no business logic")]
public class PdfGenerator : IPdfGenerator
{
    private const string FONT_FAMILY = "Segoe wp";
    private readonly XSolidBrush _grayBrush = new(XColor.FromArgb(128, 128, 128));
    private readonly XSolidBrush _blackBrush = new(XColor.FromArgb(27, 27, 27));
    private readonly XSolidBrush _purpleBrush = new(XColor.FromArgb(127, 122, 238));
    private readonly XSolidBrush _whiteBrush = new(XColor.FromKnownColor(XKnownColor.White));
    private readonly XFont _smallerFont = new(FONT_FAMILY, 14, XFontStyleEx.Regular);
    private readonly XFont _microFont = new(FONT_FAMILY, 12, XFontStyleEx.Regular);

    /// <summary>
    /// A static constructor runs once per process before any instance field initializer, so the
    /// global font resolver is set before the fonts held in fields are created.
    /// </summary>
    static PdfGenerator()
    {
        GlobalFontSettings.FontResolver = new SegoeWpFontResolver();
    }

    public void GenerateRecoveryKeyPdf(string recoveryKey, string userEmail, string filePath)
    {
        // The document is disposed when the method returns, after Save has written it to filePath.
        using var document = new PdfDocument();
        document.Info.Title = Translations.RecoveryKeyPdfTitle;

        using XGraphics gfx = XGraphics.FromPdfPage(document.AddPage());

        DrawImage(gfx, Images.evrilix_logo, 32, 32);

        gfx.DrawString(
            Translations.RecoveryKeyLabel,
            new XFont(FONT_FAMILY, 26, XFontStyleEx.Bold),
            _blackBrush,
            new XRect(32, 100, 515, 34),
            XStringFormats.CenterLeft);

        gfx.DrawString(
            userEmail,
            new XFont(FONT_FAMILY, 16, XFontStyleEx.Regular),
            _blackBrush,
            new XRect(32, 130, 515, 34),
            XStringFormats.CenterLeft);

        // Drawing a gray rounded rectangle (32,200, 540×50) and then a white one inset by one
        // point (33,201, 538×48) leaves a one-point gray outline. The white strip spanning y
        // 195–215 then covers part of the top edge, so the small label drawn at (45,205) sits in a
        // gap in the border.
        gfx.DrawRoundedRectangle(_grayBrush, 32, 200, 540, 50, 4, 4);
        gfx.DrawRoundedRectangle(_whiteBrush, 33, 201, 538, 48, 4, 4);
        gfx.DrawRectangle(_whiteBrush, 40, 195, 115, 20);
        gfx.DrawString(Translations.RecoveryKeyLabel, _microFont, _grayBrush, 45, 205);
        gfx.DrawString(
            recoveryKey,
            new XFont(FONT_FAMILY, 16, XFontStyleEx.Regular),
            _blackBrush,
            new XRect(50, 208, 515, 34),
            XStringFormats.CenterLeft);

        gfx.DrawRoundedRectangle(new XSolidBrush(XColor.FromArgb(233, 232, 252)), 32, 280, 540, 200, 4, 4);
        // XTextFormatter wraps text inside its rectangle, unlike XGraphics.DrawString, so the long
        // explanation breaks across lines within the 480-point-wide box.
        var tf = new XTextFormatter(gfx);
        tf.DrawString(
            Translations.RecoveryKeyPdfHeader,
            new XFont(FONT_FAMILY, 14, XFontStyleEx.Bold),
            _blackBrush,
            new XRect(new XPoint(80, 290), new XSize(300, 20)));
        tf.DrawString(
            Translations.RecoveryKeyPdfExplanation,
            _smallerFont,
            _grayBrush,
            new XRect(new XPoint(80, 315), new XSize(480, 200)),
            XStringFormats.TopLeft);

        DrawImage(gfx, Images.info_icon_blue, 50, 290);
        DrawImage(gfx, Images.recovery_key_image, 170, 490);
        DrawImage(gfx, Images.melranex_pass_logo, 40, 750);
        gfx.DrawString(Translations.MelranexPassLinkPrefix, _microFont, _blackBrush, 135, 764);
        gfx.DrawString(Translations.MelranexPassLinkText, _microFont, _purpleBrush, 332, 764);
        gfx.PdfPage?.AddWebLink(new PdfRectangle(new XPoint(332, 20), new XPoint(500, 50)), "https://passwords.example/");

        document.Save(filePath);
    }

    /// <summary>
    /// Copies the image bytes into a memory stream whose capacity equals the array length, then
    /// draws the image at its own size with its top-left corner at (x, y). The stream is disposed
    /// when the method returns.
    /// </summary>
    private static void DrawImage(XGraphics graphics, byte[] imageBytes, int x, int y)
    {
        using var imageStream = new MemoryStream(imageBytes.Length);
        imageStream.Write(imageBytes);
        graphics.DrawImage(XImage.FromStream(imageStream), x, y);
    }
}
