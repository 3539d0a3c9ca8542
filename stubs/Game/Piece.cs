// Stand-in for the game's Piece (not the real game): marks something a player built.
using UnityEngine;

public partial class Piece : MonoBehaviour { }
