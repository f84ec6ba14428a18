/*
 * Wraps a FileGroup for the UI, turning its extension list into comma-separated text and back, and
 * giving display captions for its content type. The FileExtensions setter checks the text against
 * the regex, normalizes it and rebuilds the list directly on the wrapped group, so edits land in
 * the FileGroup passed to the constructor. Name falls back to the type caption when the group has
 * none. The two caption helpers are static and need no instance.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MelsaRa.Shared.Lib.UI.MVVM;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using Resources = MelsaRa.AutoBackup.WinApp.Properties.Resources;


namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
    public class FileGroupViewModel : ObservableObject
    {
        #region Properties
        public FileGroup FileGroup { get; private set; }
        /// <summary>
        /// Round-trips through the text box: the getter joins with ", " and the setter strips those
        /// spaces again, so ["JPG","PNG"] shows as "JPG, PNG" and reads back unchanged.
        /// </summary>
        public string FileExtensions
        {
            get
            {
                // A null list shows as empty text rather than failing in the join.
                if (FileGroup.FileExtensions == null)
                {
                    return "";
                }

                string commaSeparatedFileExtensions = String.Join(", ", FileGroup.FileExtensions.ToArray());
                return commaSeparatedFileExtensions;
            }
            set
            {
                // Rejected or null input clears the extensions to null rather than keeping the old
                // list.
                if (value != null && IsTextAllowedInFileExtensions(value))
                {
                    // Spaces are dropped and CRLF line breaks become commas; entries are
                    // upper-cased and duplicates and empties skipped, e.g. "jpg, JPG,,png" gives
                    // JPG, PNG.
                    string[] fileExtensions = value.Replace(" ", "").Replace("\r\n", ",").Split(',');
                    // A fresh list replaces the old one before filling, so earlier entries are
                    // never merged with the new text.
                    FileGroup.FileExtensions = new List<string>();
                    foreach (string fileExtension in fileExtensions)
                    {
                        // The duplicate check uses the upper-cased form, so "jpg" after "JPG" is
                        // skipped.
                        if (!string.IsNullOrEmpty(fileExtension) && !FileGroup.FileExtensions.Contains(fileExtension.ToUpperInvariant()))
                        {
                            FileGroup.FileExtensions.Add(fileExtension.ToUpperInvariant());
                        }
                    }
                }
                else
                {
                    FileGroup.FileExtensions = null;
                }
            }
        }

        /// <summary>
        /// The whole text, across all lines, must consist of allowed characters to pass.
        /// </summary>
        private static readonly Regex _regex = new Regex(@"\A[0-9a-zA-Z,\r\n ]+\z");

        /// <summary>
        /// The pattern needs at least one character, so empty text fails and the setter then clears
        /// the extensions to null; callers must not pass null, which Regex.IsMatch rejects with an
        /// exception.
        /// </summary>
        public static bool IsTextAllowedInFileExtensions(string text)
        {
            return _regex.IsMatch(text);
        }

        public FileGroup.ContentType FileType => FileGroup.FileType;
        public string Name
        {
            get
            {
                // An unnamed group shows its type's caption; unknown types give an empty name.
                if (string.IsNullOrEmpty(FileGroup.Name))
                {
                    return GetTextFromType(FileGroup.FileType);
                }
                else
                {
                    return FileGroup.Name;
                }
            }
            set
            {
                FileGroup.Name = value;
            }
        }

        /// <summary>
        /// Caption for each known content type; any other value gives an empty string, which Name
        /// then shows for an unnamed group.
        /// </summary>
        public static string GetTextFromType(FileGroup.ContentType fileType)
        {
            switch (fileType)
            {
                case FileGroup.ContentType.None:
                    return Resources.FileGroup_Type_AllFiles;
                case FileGroup.ContentType.Photo:
                    return Resources.FileGroup_Type_Photo;
                case FileGroup.ContentType.PhotoRaw:
                    return Resources.FileGroup_Type_PhotoRaw;
                case FileGroup.ContentType.Picture:
                    return Resources.FileGroup_Type_Pictures;
                case FileGroup.ContentType.Video:
                    return Resources.FileGroup_Type_Video;
                case FileGroup.ContentType.Music:
                    return Resources.FileGroup_Type_Music;
                case FileGroup.ContentType.Office:
                    return Resources.FileGroup_Type_Office;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Longer summary text per type; unlike GetTextFromType, Photo, PhotoRaw and Picture
        /// collapse into one entry.
        /// </summary>
        public static string GetSummaryTextFromType(FileGroup.ContentType fileType)
        {
            switch (fileType)
            {
                case FileGroup.ContentType.None:
                    return Resources.FileGroup_Type_AllFiles_Summary;
                // All three picture types share one summary text.
                case FileGroup.ContentType.Photo:
                case FileGroup.ContentType.PhotoRaw:
                case FileGroup.ContentType.Picture:
                    return Resources.FileGroup_Type_Photo_Summary;
                case FileGroup.ContentType.Video:
                    return Resources.FileGroup_Type_Video_Summary;
                case FileGroup.ContentType.Music:
                    return Resources.FileGroup_Type_Music_Summary;
                case FileGroup.ContentType.Office:
                    return Resources.FileGroup_Type_Office_Summary;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Not raised on change; a bound view only sees it on reload.
        /// </summary>
        public bool Enabled { get; set; } = true;
        #endregion

        #region Constructor
        /// <summary>
        /// The group is kept by reference, not copied, and every property reads it, so a null group
        /// fails on first access.
        /// </summary>
        public FileGroupViewModel(FileGroup fileGroup)
        {
            FileGroup = fileGroup;
        }
        #endregion
    }
}
