/*
 * Pairs a file name with its folder path, with no logic.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class FilePath
    {
        public string FileName { get; set; }
           public string FolderPath { get; set; }

    }
}
