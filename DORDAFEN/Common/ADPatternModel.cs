


/*
 * Holds a pattern's integer value and name as plain settable properties.
 */
namespace DORDAFEN
{
   public  class ADPatternModel
    {
        public int PatternValues { get; set; }
        public string PatternName { get; set; }





    }
}
