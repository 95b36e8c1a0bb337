/*
 * Key strings under which values are stored on instances; all but one are made by prefixing
 * NAME_SPACE and a dot, so PROJECT_NAME is "telsazo.pack.project_name". They are const and fixed
 * at compile time, and changing NAME_SPACE or a suffix changes the key text, so values stored
 * under the old text are not found under the new one.
 */
namespace TELSAZO.Pack.Data
{
    /// <summary>
    /// Attribute user-text keys written onto title-block and label instances; template text fields show them.
    /// </summary>
    internal static class ObjectStringKeys
    {
        /// <summary>
        /// The prefix shared by every key below except GENERATED_GEOMETRY_SIGNATURE.
        /// </summary>
        internal const string NAME_SPACE = "telsazo.pack";

        internal const string GENERATED_GEOMETRY_SIGNATURE = "GeneratedGeometrySignature"; // user dictionary key, not copied to attributes
        /// <summary>
        /// Its full text is "telsazo.pack.associated_layout_id".
        /// </summary>
        internal const string ASSOCIATED_LAYOUT_ID = NAME_SPACE + ".associated_layout_id";

        /// <summary>
        /// The numeric suffixes are part of the key text, as in "telsazo.pack.project_address_1".
        /// </summary>
        internal const string PROJECT_IDENTIFIER = NAME_SPACE + ".project_identifier";
        internal const string PROJECT_ADDRESS_1 = NAME_SPACE + ".project_address_1";
        internal const string PROJECT_ADDRESS_2 = NAME_SPACE + ".project_address_2";
        internal const string PROJECT_CUSTOM_1 = NAME_SPACE + ".project_custom_1";
        internal const string PROJECT_CUSTOM_2 = NAME_SPACE + ".project_custom_2";
        internal const string PROJECT_CUSTOM_3 = NAME_SPACE + ".project_custom_3";
        internal const string PROJECT_NAME = NAME_SPACE + ".project_name";
        internal const string PROJECT_CLIENT = NAME_SPACE + ".project_client";
        internal const string PROJECT_CLIENT_ADDRESS_1 = NAME_SPACE + ".project_client_address_1";
        internal const string PROJECT_CLIENT_ADDRESS_2 = NAME_SPACE + ".project_client_address_2";
        internal const string PROJECT_PACKAGE_STAGE_CODE = NAME_SPACE + ".project_package_stage_code";
        internal const string PROJECT_PACKAGE_STAGE_DESCRIPTION = NAME_SPACE + ".project_package_stage_description";
        internal const string PROJECT_PACKAGE_TYPE = NAME_SPACE + ".project_package_type";

        /// <summary>
        /// Layout-level keys, each made from the prefix plus "layout_" and the field name.
        /// </summary>
        internal const string LAYOUT_DRAWN_BY = NAME_SPACE + ".layout_drawn_by";
        internal const string LAYOUT_CHECKED_BY = NAME_SPACE + ".layout_checked_by";
        internal const string LAYOUT_APPROVED_BY = NAME_SPACE + ".layout_approved_by";
        internal const string LAYOUT_CUSTOM_1 = NAME_SPACE + ".layout_custom_1";
        internal const string LAYOUT_CUSTOM_2 = NAME_SPACE + ".layout_custom_2";
        internal const string LAYOUT_CUSTOM_3 = NAME_SPACE + ".layout_custom_3";
        internal const string LAYOUT_NUMBER = NAME_SPACE + ".layout_number";
        internal const string LAYOUT_REVISION = NAME_SPACE + ".layout_revision";
        internal const string LAYOUT_SCALE = NAME_SPACE + ".layout_scale";
        internal const string LAYOUT_TALLY = NAME_SPACE + ".layout_tally";
        internal const string LAYOUT_TITLE = NAME_SPACE + ".layout_title";
        internal const string LAYOUT_SECTION_TITLE = NAME_SPACE + ".layout_section_title";

        internal const string DETAIL_LABEL_NUMBER = NAME_SPACE + ".detail_label_number";
        /// <summary>
        /// The constant's name and its key text differ: the stored key is
        /// "telsazo.pack.detail_title", so search for that string.
        /// </summary>
        internal const string DETAIL_LABEL_NAME = NAME_SPACE + ".detail_title";
        internal const string DETAIL_LABEL_TYPE = NAME_SPACE + ".detail_label_type";
        internal const string DETAIL_LABEL_SCALE = NAME_SPACE + ".detail_label_scale";
    }
}
