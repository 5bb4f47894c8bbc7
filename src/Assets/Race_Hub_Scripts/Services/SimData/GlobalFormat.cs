/*
 * Declares an empty class with no fields or methods in the sim data namespace.
 */
namespace Assets.Race_Hub_Scripts.Services.SimData
{
    public class GlobalFormat
    {
       
    }
}
