// Stand-in for the outside library DropNet: the answer to a share request.
namespace DropNet.Models
{
    /// <summary>A public link to a file or folder.</summary>
    public class ShareResponse
    {
        public string Url { get; set; }
    }
}
