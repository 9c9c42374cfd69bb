namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Cell of DeviceSettings' 4 by 4 grid.
    /// </summary>
    internal class MenuItemSettings
    {
        internal MenuItemSettings()
        {
        }
    }
}
