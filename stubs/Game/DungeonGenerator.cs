// Stand-in for the game's DungeonGenerator (not the real game): the dungeon of a location, a box
// of m_size centred on its transform, and the rooms placed in it. A host creates it on a GameObject
// named after the dungeon and adds the Room components it places to m_rooms.
using System.Collections.Generic;
using UnityEngine;

public partial class DungeonGenerator : MonoBehaviour
{
    public Vector3 m_size;
    public List<Room> m_rooms = new List<Room>();
}
