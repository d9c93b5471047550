/*
 * Holds the file path the good-word dictionary loads from and saves to.
 */
namespace CheckLib.Checker
{
    public class DictConfig
    {
        public required string GoodWordDictFileName { get; set; }
    }
}
