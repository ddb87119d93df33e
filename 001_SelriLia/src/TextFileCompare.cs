#region Using directives

using System;
using System.IO;

#endregion

namespace SelriLia {
  /// <summary>
  /// This class provides functionality for comparing text files.
  /// </summary>
  public static partial class TextFileCompare {
    #region External methods

    public static I Create() {
      return new Concrete();
    }

    #endregion

    #region External methods

    /// <summary>
    /// This method compares two text files.
    /// </summary>
    /// <param name="iFilePathToFirstFile">
    /// The path to the first file to be compared.
    /// </param>
    /// <param name="iFilePathToSecondFile">
    /// The path to the second file to be compared.
    /// </param>
    /// <param name="oIsTheSame">
    /// Whether the contents of the two files are the same. If there is a
    /// failure, this is set to false.
    /// </param>
    /// <param name="iMaxNumOfDifferentLines">
    /// The max number of lines that the two files are allowed to differ by
    /// before we stop comparing them.
    /// </param>
    /// <returns>
    /// Whether the files could be compared. False indicates that there was
    /// an error reading one of them. True does not necessarily mean that
    /// the files were the same. Callers should check the oIsTheSame
    /// parameter.
    /// </returns>
    public static bool TryCompare(
        string iFilePathToFirstFile,
        string iFilePathToSecondFile,
        out bool oIsTheSame,
        int? iMaxNumOfDifferentLines = null) {

      bool success = true;
      oIsTheSame = false;

      I theObject = TextFileCompare.Create();

      success = theObject.TryCompare(
          iFilePathToFirstFile,
          iFilePathToSecondFile,
          out oIsTheSame,
          iMaxNumOfDifferentLines);

      return success;
    }

    #endregion

    #region Internal classes

    private class Concrete : I {
      #region - Public Methods -

      public Concrete() { }

      public bool TryCompare(
          string iFilePathToFirstFile,
          string iFilePathToSecondFile,
          out bool oIsTheSame,
          int? iMaxNumOfDifferentLines = null) {

        bool success = true;
        oIsTheSame = false;

        StreamReader firstFileStream = null;

        // OnDisposeAction runs the lambda when the block exits, even on exceptions. The lambda
        // reads the variable at that moment, so it disposes whichever reader TryGetFileStream
        // assigned.
        using (
            new OnDisposeAction(() => { 
              if (firstFileStream != null) { 
                firstFileStream.Dispose();
              }
            })) {
          // Open the 1st file.
          success = this.TryGetFileStream(iFilePathToFirstFile, ref firstFileStream);
          if (success && firstFileStream != null) {
            StreamReader secondFileStream = null;

            // Open the 2nd file.
            using (
                new OnDisposeAction(() => {
                  if(secondFileStream != null) {
                    secondFileStream.Dispose();
                  }
                })) {

              success = this.
                  TryGetFileStream(iFilePathToSecondFile, ref secondFileStream);

              if (success && secondFileStream != null) {
                // Compare the FileStreams.
                success = this.TryCompareFileStreams(
                    firstFileStream,
                    secondFileStream,
                    out oIsTheSame,
                    iMaxNumOfDifferentLines);
              }
            }
          }
        }

        return success;
      }

      #endregion

      #region - Private Methods -

      /// <summary>
      /// Returns true whenever both readers exist, even if the files differ. Only oIsTheSame
      /// reports the result.
      /// </summary>
      private bool TryCompareFileStreams(
          StreamReader firstFileStream,
          StreamReader secondFileStream,
          out bool oIsTheSame,
          int? iMaxNumOfDifferentLines = null) {

        int numOfDifferences = 0;

        oIsTheSame = true;

        if (firstFileStream == null) {
          return false;
        } else if (secondFileStream == null) {
          return false;
        } else {
          // Compares line by line until either file runs out. If the lines differ more times than
          // the allowed count, it stops early. A null limit counts as 0, so one differing line is
          // enough to mark the files different. Example: with a limit of 2, the third differing
          // line stops the loop.
          while (!firstFileStream.EndOfStream && !secondFileStream.EndOfStream) {
            string firstFileLine = firstFileStream.ReadLine();
            string secondFileLine = secondFileStream.ReadLine();

            // Lines under the limit may differ and still leave oIsTheSame true.
            if (firstFileLine != secondFileLine) {
              ++numOfDifferences;
            }

            if (iMaxNumOfDifferentLines.GetValueOrDefault() < numOfDifferences) {
              oIsTheSame = false;
              break;
            }
          }

          // Compare if both EOFs are in the same place.
          if (firstFileStream.EndOfStream != secondFileStream.EndOfStream) {
            oIsTheSame = false;
          }

          return true;
        }
      }

      private bool TryGetFileStream(string iFilePath, ref StreamReader stream) {
        bool success = false;
        stream = null;

        try {
          // A missing file returns false without calling CONTRACTS.Fail. Only an exception while
          // opening reaches Fail.
          if (File.Exists(iFilePath)) {
            stream = new StreamReader(iFilePath);
            success = true;
          } else {
            success = false;
          }
        } catch (Exception e) {
          CONTRACTS.Fail(e.Message);

          success = false;
          stream = null;
        }

        return success;
      }
      #endregion
    }

    #endregion

    #region Interface for this class

    public interface IRO {
      #region - Public Methods -

      bool TryCompare(
            string iFilePathToFirstFile,
            string iFilePathToSecondFile,
            out bool oIsTheSame,
            int? iMaxNumOfDifferentLines = null);

      #endregion
    }
    #endregion
  }
}
