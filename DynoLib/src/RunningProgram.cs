/*
 * Wraps a window handle with its title and ids, filled by helper calls at construction, and treats
 * two entries as the same when they share a handle.
 */
using System;
using System.Drawing;


namespace DynoLib
{
   public class RunningProgram
   {
      public Bitmap Snapshot;
      public string Title;
      public IntPtr Hwnd;
      public Rectangle Location;
      public Rectangle StartLocation;
      public Rectangle CurrentLocation;
      public int l, r, t, b;
      public uint pid, threadid;
      public RunningProgram(IntPtr hwnd)
      {
         Hwnd = hwnd;
         Title = Helpers.GetWindowName(hwnd);
         // pid is passed by ref so the helper can fill it, while threadid takes the return value.
         threadid = Helpers.GetWindowThreadProcessId(hwnd, ref pid);
      }
      public static bool operator ==(RunningProgram x, RunningProgram y)
      {
         // Two entries are equal when their window handles match. Null equals only null.
         try
         {
            return x.Hwnd == y.Hwnd;
         }
         catch (NullReferenceException)
         {
            // Reached when x or y is null. Casting to object skips this operator and avoids
            // recursion, so two nulls give true and one null gives false.
            return (object)x == (object)y;
         }
      }
      public static bool operator !=(RunningProgram x, RunningProgram y)
      {
         return !(x == y);
      }
      public override bool Equals(object obj)
      {
         RunningProgram programImLookingFor = (RunningProgram)obj;
         return Hwnd == programImLookingFor.Hwnd;
      }
      public override int GetHashCode()
      {
         // Hashing only the handle matches Equals, which also compares only Hwnd.
         return Hwnd.GetHashCode();
      }
   }
}
