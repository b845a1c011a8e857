/*
 * Pairs an integer value with an integer Label. It has no logic and raises no notifications.
 */
namespace DORDAFEN
{
    public class RFClass
    {
        public  int value { get; set; }
        public int Label { get; set; }



    }
}
