/*
 * A plain data row that groups a named key with an untyped value.
 */
namespace IxneLio.Pages
{
    public class GroupKeyValue
    {
        public string Group { get; set; }
        public string Key { get; set; }
        public object Value { get; set; }
    }
}
