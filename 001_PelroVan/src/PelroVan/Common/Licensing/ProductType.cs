/*
 * String codes for licensed product categories, with separate codes for singular and plural forms;
 * compare against these constants rather than against literal strings.
 */
namespace Pelrovan.Common.Licensing
{
    public static class ProductType
    {   
        public const string DATASOURCE = "PType1";
        public const string DATASOURCES = "PType2";
        public const string MODULEDEFINITION = "PType3";
        public const string MODULEDEFINITIONS = "PType4";
        public const string USERPACK = "PType5";        
        public const string FEATURES = "PType6";
    }
}
