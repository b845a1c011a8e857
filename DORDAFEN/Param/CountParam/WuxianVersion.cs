/*
 * WuxianVersion holds an Index and an xhName, plus a list of WirelessItem entries with the same
 * two fields. That list is null until it is assigned.
 */
using System;
using System.Collections.Generic;


 


namespace DORDAFEN
{
   public  class WirelessItem
    {
        public  int Index { get; set; }
        public string xhName { get; set; }



    }



   public  class WuxianVersion
    {
        public  int Index { get; set; }
        public string xhName { get; set; }

        public List<WirelessItem> WuxianXinList { get; set; }



    }
}
