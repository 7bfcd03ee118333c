using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lib.WPF.Controls.OpenFileDialog;

namespace Lib.WPF.Controls.OpenFilePreview
{
    /// <summary>
    /// Backs OpenFilePreviewView: the folder tree, the filtered files of the chosen folder and
    /// the chosen file. It holds no WPF type.
    /// </summary>
    internal class OpenFilePreviewModel : OpenDialogViewModelBase
    {
        private static readonly HashSet<string> _avExtensions = new(StringComparer.OrdinalIgnoreCase)
        {
            ".mp3", ".wav", ".wma", ".m4a", ".mp4", ".wmv", ".avi", ".mov", ".mpg", ".mpeg"
        };

        private FolderItem _selectedFolder;
        private KeyValuePair<string, string> _selectedFilter;
        private FileItem _selectedFile;

        /// <summary>
        /// filter takes the usual "Pictures|*.png;*.jpg|Video|*.mp4" form.
        /// </summary>
        public OpenFilePreviewModel(string filter)
        {
            Folders = Directory.GetLogicalDrives().Select(d => new FolderItem(d)).ToList();
            var parts = filter.Split('|');
            for (var i = 0; i + 1 < parts.Length; i += 2)
            {
                Filters.Add(new KeyValuePair<string, string>(parts[i], parts[i + 1]));
            }

            _selectedFilter = Filters.FirstOrDefault();
        }

        public event EventHandler FileChanged;

        public IList<FolderItem> Folders { get; }

        public IList<KeyValuePair<string, string>> Filters { get; } = new List<KeyValuePair<string, string>>();

        public IList<FileItem> Files { get; private set; } = new List<FileItem>();

        public FileType FileType { get; private set; }

        public FolderItem SelectedFolder
        {
            get => _selectedFolder;
            set
            {
                _selectedFolder = value;
                LoadFiles();
            }
        }

        public KeyValuePair<string, string> SelectedFilter
        {
            get => _selectedFilter;
            set
            {
                _selectedFilter = value;
                LoadFiles();
            }
        }

        /// <summary>
        /// Setting a file sets FileType by its extension, then raises FileChanged.
        /// </summary>
        public FileItem SelectedFile
        {
            get => _selectedFile;
            set
            {
                _selectedFile = value;
                if (value == null)
                {
                    return;
                }

                FileType = _avExtensions.Contains(Path.GetExtension(value.Path)) ? FileType.AvData : FileType.Image;
                FileChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Closes with true and the chosen path; with no file chosen the dialog stays open.
        /// </summary>
        public void Open()
        {
            if (SelectedFile == null)
            {
                return;
            }

            SelectPath = SelectedFile.Path;
            Close(true);
        }

        public void Cancel()
        {
            Close(false);
        }

        private void LoadFiles()
        {
            var files = new List<FileItem>();
            if (SelectedFolder != null)
            {
                try
                {
                    files = SelectedFilter.Value.Split(';')
                        .SelectMany(pattern => Directory.EnumerateFiles(SelectedFolder.Path, pattern))
                        .Distinct()
                        .Select(path => new FileItem(path))
                        .ToList();
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // An unreadable folder shows no files.
                }
            }

            Files = files;
            OnPropertyChanged(nameof(Files));
        }
    }

    internal class FileItem
    {
        public FileItem(string path)
        {
            Path = path;
            var name = System.IO.Path.GetFileName(path);
            // A drive root has no name of its own, so it shows its whole path.
            Name = name.Length > 0 ? name : path;
        }

        public string Name { get; }

        public string Path { get; }
    }

    /// <summary>
    /// A folder of the tree; its subfolders are read the first time the tree asks for them.
    /// </summary>
    internal class FolderItem : FileItem
    {
        private IList<FolderItem> _children;

        public FolderItem(string path) : base(path)
        {
        }

        public IList<FolderItem> Children => _children ??= ReadChildren();

        private IList<FolderItem> ReadChildren()
        {
            try
            {
                return Directory.GetDirectories(Path).Select(d => new FolderItem(d)).ToList();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return new List<FolderItem>();
            }
        }
    }
}
