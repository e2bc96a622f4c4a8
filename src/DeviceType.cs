/*
 * Enumerates device form factors, ending with the member Unbekannt.
 */
namespace IxneLio.Model
{
    public enum DeviceType
    {
        Desktop,
        Notebook,
        Tablet,
        AIO,
        Handheld,
        Unbekannt
    }
}
