/*
 * Lists item kinds: three chip variants, two clocks, ketchup and gift.
 */
using Evrivo;
using UnityEngine;

namespace Evrivo
{
   public enum ItemType
   {
      NormalChip, BadChip, SuperChip,
      GoodClock, BadClock,
      Ketchup,Gift
   }
}
