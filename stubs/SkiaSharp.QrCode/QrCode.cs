// Stand-in for SkiaSharp.QrCode.Image.QrCode of the SkiaSharp.QrCode package: QRCoder encodes the content and draws a PNG of about the asked size.
using QRCoder;

namespace SkiaSharp.QrCode.Image;

public class QrCode
{
    private readonly string _content;
    private readonly Vector2Slim _size;

    // The image is always PNG, as ScannableQrCode labels it (data:image/png).
    public QrCode(string content, Vector2Slim size, SKEncodedImageFormat format)
    {
        _content = content;
        _size = size;
    }

    public void GenerateImage(Stream stream, bool resetStreamPosition, ECCLevel eccLevel)
    {
        using var generator = new QRCodeGenerator();
        using var data = generator.CreateQrCode(_content, Enum.Parse<QRCodeGenerator.ECCLevel>(eccLevel.ToString()));
        var pixelsPerModule = Math.Max(1, Math.Min(_size.X, _size.Y) / data.ModuleMatrix.Count);
        stream.Write(new PngByteQRCode(data).GetGraphic(pixelsPerModule));
        if (resetStreamPosition)
            stream.Position = 0;
    }
}
