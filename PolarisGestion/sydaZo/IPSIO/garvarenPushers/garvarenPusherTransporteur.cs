/*
 * Maps carrier rows for pushing. The quarantaine value is 1 when the carrier is quarantined or
 * when its site differs from the {2} placeholder left in the expression, so a carrier of another
 * site is sent as quarantined.
 */
using System;
using LoadResources;

namespace sydaZo.IPSIO.garvarenPushers
{
  [Obsolete]
  class garvarenPusherTransporteur : garvarenPusher
  {
    public garvarenPusherTransporteur()
      : base("transporteur", "si_transporteur", "t", 100, LoadPack.PseudoTranslate("Transporteurs"))
    {
      this._Maps = new garvarenPusherMap[] {
        garvarenPusherMap.Create("no_transporteur", "t.no_si_transporteur"),
        garvarenPusherMap.Create("t.nom"),
        garvarenPusherMap.Create("t.description"),
        garvarenPusherMap.Create("quarantaine", "CASE WHEN (t.quarantaine <> 0 OR t.no_si_site <> {2}) THEN 1 ELSE 0 END")              
      };
    }

    protected override void OnBeforeDataQuery()
    {
      base.OnBeforeDataQuery();
    }
  }

  
}
