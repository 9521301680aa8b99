/*
 * Delegate that receives a dictionary of Player entries keyed by long identifiers.
 */
using System.Collections.Generic;

namespace IxvoVo.Multiplayer
{
    public delegate void PlayerUpdateHandler(Dictionary<long, Player> playersSnapshot);
}
