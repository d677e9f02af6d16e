namespace Autodesk.Navisworks.Internal.ApiImplementation
{
  /// <summary>
  /// Marks an assembly with its copyright
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = false)]
  public sealed class AutodeskCopyrightAttribute : System.Attribute
  {
    public string Text
    {
      // The getter keeps no state and returns the same literal on every call.
      get { return "Copyright 2010 Example Software Corp.  All rights reserved. This computer source code and related instructions and comments are the unpublished confidential and proprietary information of Example Software Corp. and are protected under United States and foreign intellectual property laws. They may not be disclosed to, copied or used by any third party without the prior written consent of Example Software Corp."; }
    }
  }
}
