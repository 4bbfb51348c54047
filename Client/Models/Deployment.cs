/*
 * Carries one product name, which DownloadViewModel uses to build a client for the release server.
 */
namespace Client.Models
{
    public class Deployment
    {
        public Deployment() { }

        public string DownloadProductName{ get; set; }
    }
}
