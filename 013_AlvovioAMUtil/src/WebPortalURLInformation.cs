namespace Alvovio.AM.Util
{
    /// <summary>
    /// The address of a web portal held by an IIS site's virtual directory.
    /// </summary>
    public class WebPortalURLInformation
    {
        public string WebPortalURL { get; set; }
    }
}
