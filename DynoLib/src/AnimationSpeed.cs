/*
 * Defines named animation speed levels, each tied to an odd integer from 1 to 11.
 */
using Microsoft.WindowsCE.Forms;
using OpenNETCF.Windows.Forms;

namespace DynoLib
{
    public enum AnimationSpeed
    {
        Off = 1,
        Fastest = 3,
        Fast = 5,
        Medium = 7,
        Smooth = 9,
        Smoothest = 11
    }
}
