/*
 * Names four field data types, each with a Description attribute holding a type keyword such as
 * INT, DATETIME or BIT.
 */
using System.ComponentModel;

namespace MW_ERP_Integration
{
    public enum FieldType
    {
        [DescriptionAttribute("STRING")]
        FT_String,
        [DescriptionAttribute("INT")]
        FT_INT,
        [DescriptionAttribute("DATETIME")]
        FT_DATE,
        [DescriptionAttribute("BIT")]
        FT_BIT,
    }
}
