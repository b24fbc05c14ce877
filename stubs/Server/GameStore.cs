// Stand-in for the game's back-end database: what the game server keeps in the store (friend requests).
using System.Collections.Generic;

public partial class Account
{
    public List<int> Requests = new List<int>();   // IdGlobal of the players this one asked to be buddies with
}
