/*
 * Names two field kinds, each tagged with a Description attribute string.
 */
using System.ComponentModel;

namespace MW_ERP_Integration
{
    public enum CalculatedFieldType
    {
        [DescriptionAttribute("Regular")]
        Regular,
        [DescriptionAttribute("Computed")]
        Computed,
    }
}
