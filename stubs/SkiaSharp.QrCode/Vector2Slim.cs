// Stand-in for SkiaSharp.QrCode.Image.Vector2Slim of the SkiaSharp.QrCode package: the image size in pixels.
namespace SkiaSharp.QrCode.Image;

public readonly record struct Vector2Slim(int X, int Y);
