/*
 * Plain record of a file path, modification time and description.
 */
namespace AlvaNor.Services
{
    public class FileInfo
    {
        public string Path { get; set; }
        public string LastModified { get; set; }
        public string Description { get; set; }
    }
}
