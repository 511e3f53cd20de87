/*
 * Plain struct holding a pair of doubles named u and v.
 */
namespace ProjApi
{
    public struct ProjUV
    {
        public double u;
        public double v;
    }
}
