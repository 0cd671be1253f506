/*
 * Serializable list of rows, each a string-to-string dictionary.
 */
using System;
using System.Collections.Generic;

namespace FMComparison_Core
{
  [Serializable]
  public class DataToWrite
  {
    public List<Dictionary<string, string>> theArray = new List<Dictionary<string, string>>();

    public DataToWrite()
    {
    }
  }
}
