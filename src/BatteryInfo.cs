/*
 * An empty model class with no properties and no behaviour.
 */
namespace IxneLio.Model
{
    public class BatteryInfo
    {
    }
}
