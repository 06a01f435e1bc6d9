/*
 * Declares command identifiers as an enum with no explicit values, so each member's number is its
 * position from zero, and inserting or reordering members shifts those numbers.
 */
namespace PritaVio.Config
{
    public enum Commands
    {
        ZJ,
        ZJ_INDEX,
        ZJ_CL,
        ZJ_SB,
        ZJ_CS,
        ZJ_XH,
        ZJ_GYS,
        ZJ_XQ,
        ZJ_CG,
        ZJ_EXCEL,
        ZJ_TABLE,
        ZJ_HELP,
        ZJ_EXCEL_NEW,
        ZJ_STORAGE,
        ZJ_EXCEL_BOM,
        ZJ_TOKEN,
        ZJ_BULK_PURCHASE,
        ZJ_COMBINED_PURCHASE,
        ZJ_PUB_PURCHASE,
        ZJ_PURCHASE,
        ZJ_RAPID_QUOTATION,
        ZJ_DESIGN_TOOL,
        ZJ_METAL
    }
}
