namespace SharedIxvavik.Models
{
    /// <summary>
    /// Settings for calling the Ixvavik API: the base URL and the credentials.
    /// </summary>
    public class IxvavikAPIConfig
    {
        public string API_URL { get; set; }
        public string USER {get;set;}
        public string CODE {get;set;}
    }
}
