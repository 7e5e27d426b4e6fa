/*
 * Renders a single-page PDF showing the user's recovery key and email, then saves it to the given
 * path. The static constructor installs the font resolver for the whole process before any
 * instance draws, because every font here uses the same family. GenerateRecoveryKeyPdf places each
 * element at fixed coordinates in points from the top-left corner. From top to bottom, these are a
 * logo, a title, the email, an outlined box holding the key, a shaded explanation panel with
 * icons, and a footer with a web link. DrawImage turns each embedded image byte array into an
 * XImage before drawing it.
 */
using System.IO;
using EvriLix.Shared.Contracts;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;

namespace EvriLix.Shared;

public class PdfGenerator : IPdfGenerator
{
    private readonly XSolidBrush _grayBrush = new(XColor.FromArgb(128, 128, 128));

    private readonly XSolidBrush _blackBrush = new(XColor.FromArgb(27, 27, 27));

    private readonly XSolidBrush _purpleBrush = new(XColor.FromArgb(127, 122, 238));

    private readonly XSolidBrush _whiteBrush = new(XColor.FromKnownColor(XKnownColor.White));

    private readonly XFont _smallerFont = new("Segoe wp", 14);

    private readonly XFont _microFont = new("Segoe wp", 12);

    private const string FONT_FAMILY = "Segoe wp";

    static PdfGenerator()
    {
        // The resolver is static, process-wide state, so it is assigned once here rather than for
        // each document.
        GlobalFontSettings.FontResolver = new SegoeWpFontResolver();
    }

    public void GenerateRecoveryKeyPdf(string recoveryKey, string userEmail, string filePath)
    {
        using var document = new PdfDocument();

        document.Info.Title = Resources.Translations.RecoveryKeyPdfTitle;

        var page = document.AddPage();
        using var graphics = XGraphics.FromPdfPage(page);

        DrawImage(graphics, Resources.Images.evrilix_logo, 32, 32);
        graphics.DrawString(Resources.Translations.RecoveryKeyLabel, new XFont(FONT_FAMILY, 26, XFontStyleEx.Bold), _blackBrush, new XRect(32, 100, 515, 34), XStringFormats.CenterLeft);
        graphics.DrawString(userEmail, new XFont(FONT_FAMILY, 16), _blackBrush, new XRect(32, 130, 515, 34), XStringFormats.CenterLeft);

        // These three shapes form an outlined label box. The gray rounded rectangle is overlaid by
        // a white one inset by 1 point on each side, which leaves a 1-point gray border. The white
        // rectangle at y 195 then hides part of the top border, so the label drawn next appears to
        // sit in a gap in the outline.
        graphics.DrawRoundedRectangle(_grayBrush, 32, 200, 540, 50, 4, 4);
        graphics.DrawRoundedRectangle(_whiteBrush, 33, 201, 538, 48, 4, 4);
        graphics.DrawRectangle(_whiteBrush, 40, 195, 115, 20);
        graphics.DrawString(Resources.Translations.RecoveryKeyLabel, _microFont, _grayBrush, 45, 205);
        // The key is vertically centred in the band from 208 to 242, inside the outlined box that
        // spans 200 to 250.
        graphics.DrawString(recoveryKey, new XFont(FONT_FAMILY, 16), _blackBrush, new XRect(50, 208, 515, 34), XStringFormats.CenterLeft);

        graphics.DrawRoundedRectangle(new XSolidBrush(XColor.FromArgb(233, 232, 252)), 32, 280, 540, 200, 4, 4);
        var textFormatter = new XTextFormatter(graphics);
        textFormatter.DrawString(Resources.Translations.RecoveryKeyPdfHeader, new XFont(FONT_FAMILY, 14, XFontStyleEx.Bold), _blackBrush, new XRect(new XPoint(80, 290), new XSize(300, 20)));
        // XTextFormatter wraps the explanation text inside the 480 by 200 box. Text that needs
        // more space than the box is not shrunk to fit.
        textFormatter.DrawString(Resources.Translations.RecoveryKeyPdfExplanation, _smallerFont, _grayBrush, new XRect(new XPoint(80, 315), new XSize(480, 200)), XStringFormats.TopLeft);
        DrawImage(graphics, Resources.Images.info_icon_blue, 50, 290);
        DrawImage(graphics, Resources.Images.recovery_key_image, 170, 490);

        DrawImage(graphics, Resources.Images.ralrera_logo, 40, 750);
        graphics.DrawString(Resources.Translations.RalreRaLinkPrefix, _microFont, _blackBrush, 135, 764);
        graphics.DrawString(Resources.Translations.RalreRaLinkText, _microFont, _purpleBrush, 332, 764);
        page.AddWebLink(new PdfRectangle(new XPoint(332, 20), new XPoint(500, 50)), "https://ralrera.com/");

        document.Save(filePath);
    }

    private static void DrawImage(XGraphics graphics, byte[] imageBytes, int x, int y)
    {
        // The capacity is preset to the image length, so the buffer is not resized while the bytes
        // are written.
        using var memStream = new MemoryStream(imageBytes.Length);

        memStream.Write(imageBytes);
        graphics.DrawImage(XImage.FromStream(memStream), x, y);
    }
}
