/*
 * Plain property bag describing one placed world object: model type and hash, position, rotation
 * and quaternion, flags, behaviour strings and the creator's network id.
 */
using CitizenFX.Core;

namespace TelleRen.Models
{
    public class MapObject
    {
        public string Type { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 Rotation { get; set; }
        public int Hash { get; set; }
        public bool Dynamic { get; set; }
        public Vector4 Quaternion { get; set; }
        public bool Door { get; set; }
        public string Action { get; set; }
        public string Relationship { get; set; }
        public string Weapon { get; set; }
        public int CreatedByNetId { get; set; }
    }
}
