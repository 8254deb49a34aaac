namespace QUADARIO.Base.Rest.v1
{
    /// <summary>
    /// Base of the API models: the link of the record, from which the incoming maps take the Id.
    /// </summary>
    public class ApiEntity
    {
        public string Href { get; set; }
    }
}
