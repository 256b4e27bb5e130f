/*
 * Wraps the Windows Forms folder and file dialogs and returns the selected paths. Get, GetFile and
 * GetFiles return an empty string or empty list when the user cancels or picks nothing. GetFiles
 * also checks file sizes while its dialog is still open and keeps it open until the selection fits
 * the limits.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

namespace ElreRo.Helpers
{
  internal static class FolderSelector
  {
    public static string Get()
    {
      using (var fsd = new System.Windows.Forms.FolderBrowserDialog())
      {
        var result = fsd.ShowDialog();

        // Only an OK result with a non-empty path counts, and any other outcome falls through to
        // the empty string below.
        if (System.Windows.Forms.DialogResult.OK.Equals(result) && !string.IsNullOrEmpty(fsd.SelectedPath))
        {
          return fsd.SelectedPath;
        }

      }
      return string.Empty;
    }

    public static List<string> GetMultiFolder() 
    {
      var fsd = new ElreRo.Extensions.FolderSelectDialog{ Multiselect = true };
      // The dialog result is not checked, and the list is taken from FileNames as the dialog
      // leaves it.
      fsd.ShowDialog();
      return fsd.FileNames.ToList();
    }

    public static string GetFile()
    {
      using (System.Windows.Forms.OpenFileDialog fsd = new System.Windows.Forms.OpenFileDialog())
      {
        var result = fsd.ShowDialog();

        if (System.Windows.Forms.DialogResult.OK.Equals(result) && !string.IsNullOrEmpty(fsd.FileName))
        {
          return fsd.FileName;
        }

      }
      return string.Empty;
    }

    public static List<string> GetFiles(long maxFileSize = long.MaxValue, long maxTotalSize = long.MaxValue)
    {

      using (System.Windows.Forms.OpenFileDialog fsd = new System.Windows.Forms.OpenFileDialog())
      {
        // FileOk fires before the dialog closes, so setting e.Cancel keeps the dialog open and
        // lets the user change the selection instead of returning rejected files.
        fsd.FileOk += (s, e) =>
        {
          long totalSize = 0;
          var invalidFiles = new List<string>();
          foreach (var file in fsd.FileNames)
          {
            var fileSize = new FileInfo(file).Length;
            totalSize += fileSize;
            // The per-file check uses >, so a file of exactly maxFileSize passes. The total check
            // uses >=, so a total of exactly maxTotalSize fails.
            if (fileSize > maxFileSize)
            {
              invalidFiles.Add(Path.GetFileName(file));
            }
          }

          // Oversized files are reported first, and the total is checked only when every file
          // passes. For example, with limits 10 and 25, files of 10, 10 and 5 pass the first
          // check, but their total of 25 reaches maxTotalSize and the selection is refused.
          if (invalidFiles.Any())
          {
            e.Cancel = true;
            if (invalidFiles.Count == 1)
            {
              MessageBox.Show($"File '{invalidFiles.First()}' is too big", "Info");
            }
            else
            {
              MessageBox.Show($"Too Big Files Selected:{Environment.NewLine}{string.Join(Environment.NewLine, invalidFiles)}", "Info");
            }
          }
          else if (totalSize >= maxTotalSize)
          {
            e.Cancel = true;
            MessageBox.Show($"Size of selected files is too big", "Info");
          }

        };
        fsd.Multiselect = true;
        var result = fsd.ShowDialog();

        if (System.Windows.Forms.DialogResult.OK.Equals(result) && !string.IsNullOrEmpty(fsd.FileName))
        {
          return fsd.FileNames.ToList();
        }

      }
      return new List<string>();
    }
  }
}
