/*
 * Persisted favorites singleton; its root item has a null name and path and holds the favorites in
 * Children.
 */
using Utils;

namespace File.Model
{
    public class FavoriteSetting : SettingBase
    {
        public static FavoriteSetting Instance { get; }
            = GetSettingInstance<FavoriteSetting>(SettingDefine.CompanyName, SettingDefine.ProductName, nameof(FavoriteSetting));

        public FavoriteItem FavoriteRootItem { get; set; } = new(null, null);
    }
}
