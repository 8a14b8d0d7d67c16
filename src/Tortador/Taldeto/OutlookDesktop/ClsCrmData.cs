namespace Tortador.Taldeto.OutlookDesktop
{
    /// <summary>
    /// One field set by the page (SetValue) or by the add-in, written to the item as a named
    /// property when the item is processed.
    /// </summary>
    public class ClsCrmData : ICrmData
    {
        public string FieldName { get; set; }
        public object FieldValue { get; set; }

        public string FieldDataType { get; set; }
    }
}
