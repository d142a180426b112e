/*
 * Holds one entry of a remote folder listing as VLCClient.BrowseFolder builds it, and lets a list
 * of entries be sorted by full path.
 */
using System;

namespace VLCRemote
{
    public class BrowseItemInfo : IComparable<BrowseItemInfo>
    {
        public bool IsDirectory { get; set; }
        public long Size { get; set; }
        public DateTime Date { get; set; }
        public string FullPath { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }

        public BrowseItemInfo(bool isDirectory, long size, DateTime date, string fullPath, string name, string extension)
        {
            IsDirectory = isDirectory;
            Size = size;
            Date = date;
            FullPath = fullPath;
            Name = name;
            Extension = extension;
        }

        /// <summary>
        /// Uses the current culture's string rules, not an ordinal comparison; a null FullPath
        /// here, or a null other, throws NullReferenceException.
        /// </summary>
        public int CompareTo(BrowseItemInfo other)
        {
            return FullPath.CompareTo(other.FullPath);
        }
    }
}
