/*
 * Contract for writing a diff file from two files and applying a patch file, with progress
 * reporting and cancellation.
 */
namespace PeldaDex.Common
{
    public interface IDiffUtility
    {
        void Diff(string oldFile, string newFile, string diffFile, Progress.ProgressCallback progress, Progress.CancelContext cancel);
        void Patch(string oldfile, string newfile, string patchfile, Progress.ProgressCallback progress, Progress.CancelContext cancel);
    }
}
