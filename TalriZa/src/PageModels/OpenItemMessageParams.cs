/*
 * Wraps one indexed relative path string in a get-only property that the constructor sets.
 */
namespace TalriZa.PageModels
{
    public class OpenItemMessageParams
    {
        public OpenItemMessageParams(string indexedRelativePath)
        {
            this.IndexedRelativePath = indexedRelativePath;
        }

        public string IndexedRelativePath { get; }
    }
}
