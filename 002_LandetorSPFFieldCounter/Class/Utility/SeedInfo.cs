/*
 * Holds one seed parsed from a web property-bag value.
 */
using Microsoft.SharePoint;

namespace Landetor.SPF.Fields.Counter.Class.Utility
{
    public class SeedInfo 
    {
        /// <summary>
        /// These give each token's index in the comma-separated value: name, scope, last issued
        /// number, prefix and width.
        /// </summary>
        public const int mint_PropBag_SeedName_Pos = 0;
        public const int mint_PropBag_Scope_Pos = 1;
        public const int mint_PropBag_NextValue_Pos = 2;
        public const int mint_PropBag_Prefix_Pos = 3;
        public const int mint_PropBag_Width_Pos = 4;

        public string SeedKey { get; set; }
        public string Name { get; set; }
        public SPScope Scope { get; set; }
        public string Prefix { get; set; }
        public int Width { get; set; }
        public int NextValue { get; set; }
    }
}
