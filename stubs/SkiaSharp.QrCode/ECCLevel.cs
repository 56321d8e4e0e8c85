// Stand-in for SkiaSharp.QrCode.ECCLevel of the SkiaSharp.QrCode package: only the level ScannableQrCode uses.
namespace SkiaSharp.QrCode;

public enum ECCLevel
{
    L
}
