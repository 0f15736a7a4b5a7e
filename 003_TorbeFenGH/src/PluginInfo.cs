using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace TorbeFenGH
{
  public class PluginInfo
  {
    /// <summary>
    /// Release number; raise by 1 with every release.
    /// </summary>
    public static int version = 100000001;

    public PluginInfo()
    {
    } // Increase by 1 with every release
  }

  public class TorbeFenGHInfo : GH_AssemblyInfo
  {
    public override string Name
    {
      get
      {
        return "TorbeFenGH";
      }
    }

    public override Bitmap Icon
    {
      get
      {
        return null;
      }
    }

    public override string Description
    {
      get
      {
        //Return a short string describing the purpose of this GHA library.
        return "TorbeFen";
      }
    }

    public override Guid Id
    {
      get
      {
        // This identifies the Grasshopper assembly and must stay stable across releases.
        return new Guid("99520a33-c93f-43d9-9db9-1851a3412eb2");
      }
    }

    public override string AuthorName
    {
      get
      {
        //Return a string identifying you or your company.
        return "TorbeFen";
      }
    }

    public override string AuthorContact
    {
      get
      {
        //Return a string representing your preferred contact details.
        return "TorbeFen";
      }
    }
  }
}
