using System;
using System.IO;
using System.Linq;
using Lib.WPF.Controls.OpenFilePreview;
using Xunit;

namespace Lib.WPF.Tests
{
    /// <summary>
    /// Drives OpenFilePreviewModel as OpenFilePreviewView does, over a temp folder holding
    /// a.png, b.mp4, c.txt and a subfolder.
    /// </summary>
    public class OpenFilePreviewModelTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Filter pairs are label|patterns, so Filters[0] is "Media" (png and mp4) and Filters[1]
        /// is "All"; the tests depend on that order.
        /// </summary>
        private readonly OpenFilePreviewModel _model = new("Media|*.png;*.mp4|All|*.*");

        public OpenFilePreviewModelTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "sub"));
            foreach (var name in new[] { "a.png", "b.mp4", "c.txt" })
            {
                File.WriteAllText(Path.Combine(_folder, name), "");
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder))
            {
                // Recursive, because the folder still holds files and "sub".
                Directory.Delete(_folder, true);
            }
        }

        /// <summary>
        /// Walks the tree from its drive root down to path, as a user expands it.
        /// </summary>
        private FolderItem FindNode(string path)
        {
            // Only drive roots are top-level folders, so the walk starts from the root of the temp
            // path.
            var node = _model.Folders.Single(f => f.Path == Path.GetPathRoot(path));
            foreach (var name in Path.GetRelativePath(node.Path, path).Split(Path.DirectorySeparatorChar))
            {
                node = node.Children.Single(c => c.Name == name);
            }

            return node;
        }

        private string[] FileNames()
        {
            return _model.Files.Select(f => f.Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void Files_FollowTheSelectedFolderAndFilter()
        {
            _model.SelectedFolder = FindNode(_folder);
            // Under the Media filter, c.txt is left out and "sub" never appears as a file.
            Assert.Equal(new[] { "a.png", "b.mp4" }, FileNames());

            _model.SelectedFilter = _model.Filters[1];
            Assert.Equal("All", _model.SelectedFilter.Key);
            Assert.Equal(new[] { "a.png", "b.mp4", "c.txt" }, FileNames());
        }

        [Fact]
        public void FolderNode_ListsSubfolders_AndAnUnreadableFolderHasNone()
        {
            var node = FindNode(_folder);
            Assert.Equal(new[] { "sub" }, node.Children.Select(c => c.Name));

            // The node is taken before its folder is deleted, so reading Children afterwards must
            // yield none rather than throw.
            var gone = node.Children[0];
            Directory.Delete(gone.Path);
            Assert.Empty(gone.Children);
            _model.SelectedFolder = gone;
            Assert.Empty(_model.Files);
        }

        [Fact]
        public void SelectedFile_SetsFileTypeAndRaisesFileChanged()
        {
            _model.SelectedFolder = FindNode(_folder);
            var changes = 0;
            _model.FileChanged += (sender, e) => changes++;

            _model.SelectedFile = _model.Files.Single(f => f.Name == "b.mp4");
            Assert.Equal(FileType.AvData, _model.FileType);
            Assert.Equal(1, changes);

            _model.SelectedFile = _model.Files.Single(f => f.Name == "a.png");
            Assert.Equal(FileType.Image, _model.FileType);
            Assert.Equal(2, changes);
        }

        [Theory]
        [InlineData("Open", "a.png", true)]
        [InlineData("Open", null, null)]
        [InlineData("Cancel", "a.png", false)]
        public void Show_GivesTheResultOfTheClick(string click, string file, bool? expected)
        {
            _model.SelectedFolder = FindNode(_folder);
            var closed = false;
            _model.CloseOpenDialogEventHandler = () => closed = true;
            // Show is expected to run this handler before it returns, so the click happens inside
            // the call to Show.
            _model.ShowOpenDialogEventHandler = () =>
            {
                // With a null file name SingleOrDefault yields null, so Open is clicked with no
                // file selected.
                _model.SelectedFile = _model.Files.SingleOrDefault(f => f.Name == file);
                if (click == "Open")
                {
                    _model.Open();
                }
                else
                {
                    _model.Cancel();
                }
            };

            Assert.Equal(expected, _model.Show());
            // The close handler must fire only when Show returns a result; Open with nothing
            // selected leaves the dialog open.
            Assert.Equal(expected != null, closed);
            Assert.Equal(expected == true ? Path.Combine(_folder, "a.png") : null, _model.SelectPath);
        }
    }
}
