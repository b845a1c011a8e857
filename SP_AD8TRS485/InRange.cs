/*
 * Holds one input range: the code exchanged with the device, the divisor applied to readings, and
 * the suffix shown.
 */
namespace SP_AD8TRS485
{
    public class InRange
    {
        public string Unint { get; set; } = "";
        public float Rate { get; set; } = 1000;
        public string RangeName { get; set; } = "";
        public int PGA { get; set; } = 0;
        public uint RangeValue { get; set; } = 0;
        public string Desc { get; set; } = "";
    }
}
