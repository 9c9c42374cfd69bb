namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Kind of a colour space. <see cref="ICCBasedColorSpace"/> and <see cref="LabColorSpace"/> are
    /// second names of <see cref="Icc"/> and <see cref="Lab"/>.
    /// </summary>
    public enum PdfColorSpaceType
    {
        Device = 0,
        DeviceGray,
        DeviceRgb,
        DeviceCmyk,
        CalGray,
        CalRgb,
        Lab,
        Icc,
        Indexed,
        Pattern,
        Separation,
        DeviceN,
        LabColorSpace = Lab,
        ICCBasedColorSpace = Icc
    }
}
