using UnityEngine;

namespace DungeonGuide
{
}
