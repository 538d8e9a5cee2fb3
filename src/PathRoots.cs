/*
 * Folders relative to the game root, joined with globalRoot by Path.Combine; several files share a
 * folder. The backslash separators are Windows paths.
 */
namespace Kit_Studio_2021
{
    /// <summary>
    /// The folder of each file under the game root (Settings globalRoot).
    /// </summary>
    public static class PathRoots
    {
        public const string team_bins_root = @"common\etc\pesdb";
        public const string comp_root = @"common\etc\pesdb";
        public const string compentry_root = @"common\etc\pesdb";
        public const string compreg_root = @"common\etc\pesdb";
        public const string unicolor_root = @"common\character0\model\character\uniform\team";
        public const string uniparam_root = @"common\character0\model\character\uniform\team";
        public const string kit_configs_root = @"common\character0\model\character\uniform\team";
        public const string teamcolor_root = @"common\etc";
        public const string refcolor_root = @"common\character0\model\character\uniform\referee";
        public const string badge_root = @"common\character0\model\character\uniform\badge";
        /// <summary>
        /// Unlike the others, the texture folder starts at "Asset", not "common".
        /// </summary>
        public const string kit_textures_root = @"Asset\model\character\uniform\texture\#windx11";
    }
}
