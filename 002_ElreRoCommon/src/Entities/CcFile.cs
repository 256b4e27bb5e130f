/*
 * Describes one file found by a scan: size, location, timestamps, type, selection state and the
 * set of its duplicates, plus WPF display helpers and a lazily computed CRC of sampled file bytes.
 * Properties meant only for display or the hash are marked JsonIgnore, so JSON carries the plain
 * data. AskGenerateHash raises the in-progress flag and computes the hash on a task; the Hash
 * getter waits for that work and computes synchronously if no value exists; CompareTo orders files
 * by Hash.
 */
using ElreRo.Common.Enums;
using ElreRo.Common.Extensions;
using ElreRo.Common.Helpers;
using ElreRo.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ElreRo.Common.Entities
{
    public class CcFile : IComparable
    {
        /// <summary>
        /// CcFile overrides neither Equals nor GetHashCode, so this set compares its entries by
        /// reference.
        /// </summary>
        public HashSet<CcFile> Duplicates { get; set; } = new HashSet<CcFile>();

        [JsonIgnore]
        private uint? _hash = null;
        /// <summary>
        /// Raised by AskGenerateHash before its task starts and lowered in GenerateHash's final
        /// callback; the Hash getter polls it.
        /// </summary>
        private bool _hashInProgress = false;

        public TypeType Type { get; set; }
        public string TypeStr { get; set; }
        public string TranslatedType { get { return TypeStr; } }
        public long FileSize { get; set; }
        public string Path { get; set; }
        public string FileName { get; set; }
        public bool Selected { get; set; }

        public bool HasHash()
        {
            return _hash.HasValue;
        }

        [JsonIgnore]
        public uint Hash
        {
            // Blocks the calling thread in 100 ms steps while a background hash runs, then
            // computes on this thread if still no value; reading Hash can therefore mean file I/O.
            get
            {
                while (_hashInProgress)
                    System.Threading.Tasks.Task.Delay(100).Wait();
                if (!_hash.HasValue)
                    GenerateHash();
                return _hash.Value;
            }
        }

        [JsonIgnore]
        public long FileSizeWithDuplicates { get => Duplicates?.Sum(d => d.FileSize) ?? 0; }
		public DateTime CreationTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public DateTime LastWriteTime { get; set; }

        [JsonIgnore]
        public System.Windows.Style SelectionStyle { get => (System.Windows.Style)System.Windows.Application.Current.FindResource(AllDuplicatesSelected ? "ListItemTextRed" : "ListItemText"); }

        [JsonIgnore]
        public string DuplicatesCount { get => $"{Duplicates?.Count ?? 0} Files"; }

        [JsonIgnore]
        public string DuplicatesSelected
        {
            // Empty when nothing is checked; with 2 of 5 duplicates checked it yields "2 of 5".
            get
            {
                var selectedCount = Duplicates?.Count(d => d.Checked) ?? 0;
                if (selectedCount < 1)
                    return string.Empty;

                return $"{selectedCount} of {Duplicates?.Count() ?? 0}";
            }
        }

        [JsonIgnore]
        public bool AllDuplicatesSelected { get => Duplicates?.All(d => d.Checked) ?? false; }

        public bool Checked { get; set; }

        [JsonIgnore]
        public string Size { get => FileSize.ConvertBytes(false); }

        [JsonIgnore]
        public string SizeMinimized { get => FileSize.ConvertBytesMinimized(false); }

        [JsonIgnore]
        public string FullPath
        {
            // If either part is empty the other is returned alone; "C:\a" with "b.txt" combines to
            // "C:\a\b.txt".
            get
            {
                if (string.IsNullOrEmpty(Path))
                    return FileName;
                if (string.IsNullOrEmpty(FileName))
                    return Path;
                return System.IO.Path.Combine(Path, FileName);
            }
        }
        
        [JsonIgnore]
        public string Created
        {
            get => $"{CreationTime}";
        }

        [JsonIgnore]
        public string CreatedShort
        {
            get => $"{CreationTime.ToShortDateString()}";
        }

        /// <summary>
        /// Slow! Only for populate UI.
        /// </summary>
        [JsonIgnore]
        public System.Windows.Media.Imaging.BitmapImage Icon
        {
            get
            {
                var iconSize = 32;
                // Asks for a 32 by 32 thumbnail of FullPath; a null result gives a null image
                // instead of an exception.
                var icon = WindowsThumbnailProvider.GetThumbnail(FullPath, iconSize, iconSize, ThumbnailOptions.None);
                if (icon == null)
                    return null;
                return icon.ToImageSource();
            }
        }

        /// <summary>
        /// Slow! Only for populate UI
        /// </summary>
        [JsonIgnore]
        public FileType FileType
        {
            get
            {
                // Image and Icon both map to Image; any type without a branch ends as Other.
                if (Type.Equals(TypeType.Image) || Type.Equals(TypeType.Icon))
                {
                    return FileType.Image;
                }
                if (Type.Equals(TypeType.Sound))
                {
                    return FileType.Audio;
                }
                if (Type.Equals(TypeType.Video))
                {
                    return FileType.Movie;
                }
                return FileType.Other;
            }
        }

        /// <summary>
        /// Mian dir which told user to delete all recursively.
        /// Helpful to provide information about small files in that dir.
        /// </summary>
        public string MainPath { get; set; }

        public bool FileInSpecialFolder() => PathHelper.IsPathInSpecFolder(Path);
        
        public CcFile()
        {
        }

        /// <summary>
        /// Copies location, size, times, type and MainPath only; Duplicates, TypeStr, Selected,
        /// Checked and the hash are not carried, so the copy starts with an empty set and rehashes
        /// on demand.
        /// </summary>
        public CcFile Clone()
        {
            return new CcFile()
            {
                FileSize = FileSize,
                Path = Path,
                FileName = FileName,
                CreationTime = CreationTime,
                LastAccessTime = LastAccessTime,
                LastWriteTime = LastWriteTime,
                Type = Type,
                MainPath = MainPath
            };
        }

        /// <summary>
        /// Chooses the value in order: files in a special folder get 1 without reading; a missing
        /// path gets 8; an empty file gets 0; an open or read error gets 10; otherwise the CRC of
        /// ReadPartial's sample. The final callback lowers the in-progress flag in every case.
        /// </summary>
        private void GenerateHash()
        {
            TryCatch.Exec(
                () =>
                {                  
                    if (FileInSpecialFolder())
                    {
                        _hash = 1;
                        return;
                    }
                    // Uses Path alone when FileName is empty, unlike FullPath, which also falls
                    // back when Path is empty.
                    string path = string.IsNullOrEmpty(FileName) ? Path : System.IO.Path.Combine(Path, FileName);
                    if (!System.IO.File.Exists(path))
                    {
                        _hash = 8;
                        return;
                    }
                    try
                    {
                        using (FileStream file = File.OpenRead(path))
                        {
                            using (BufferedStream bStream = new BufferedStream(file, 12000))
                            {
                                if (bStream.Length == 0)
                                {
                                    _hash = 0;
                                    return;
                                }
                                // For files of 504857 bytes or more only three 16 KB samples are
                                // hashed, so files differing elsewhere can share a hash.
                                var hashPart = bStream.ReadPartial();
                                _hash = hashPart.CountCrc();
                            }
                        }
                    }
                    catch
                    {
                        _hash = 10;
                    }
                },
                ex =>
                {
                    _hash = 10;
                },
                () =>
                {
                    _hashInProgress = false;
                });
        }

        public System.Threading.Tasks.Task AskGenerateHash()
        {
            // With a value already present or a run underway, returns a no-op task; the flag is
            // set before the task starts so callers reading Hash wait instead of starting a second
            // run.
            if (_hash.HasValue || _hashInProgress)
                return System.Threading.Tasks.Task.Factory.StartNew(() => { });
            _hashInProgress = true;
            return System.Threading.Tasks.Task.Factory.StartNew(() => GenerateHash());
        }



        /// <summary>
        /// Returns fInfo's full name if it exists as a file, otherwise recurses on its parent
        /// directory's path; any exception along the way makes the result empty.
        /// </summary>
        private string GetRealPath(FileInfo fInfo)
        {
            string path = "";
            TryCatch.Exec(
                () =>
                {
                    if (fInfo.Exists)
                    {
                        path = fInfo.FullName;
                        return;
                    }
                    path = GetRealPath(new FileInfo(fInfo.Directory.FullName));
                },
                ex =>
                {
                    path = string.Empty;
                }
            );
            return path;
        }

        public int CompareTo(object obj)
        {
            // Equal hashes give 0 and a smaller hash gives 1, so sorting puts larger hashes first;
            // a non-CcFile gives -1 and any exception gives 0. Both hashes may be computed
            // synchronously here.
            return TryCatch.Exec(() =>
            {
                if (obj is CcFile file)
                    return Hash == file.Hash ? 0 : Hash < file.Hash ? 1 : -1;
                return -1;
            },
            ex => 0);
        }
    }
}
