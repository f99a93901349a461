/*
 * Role names; combined values join single names with commas and no spaces. Renaming a role means
 * editing each combined string too. Note that User holds "Editor".
 */
namespace Zenlelin.Domain.Core.Constants.Web
{
    public static class RoleNamesConstants
    {
        public const string Administrator = "Administrator";

        public const string User = "Editor";

        public const string PdfAssigner = "PDF Assigner";

        public const string CategoryManager = "Category Manager";

        public const string UserOrAdministrator = "Editor,Administrator";

        public const string CategoryManagerOrAdministrator = "Category Manager,Administrator";

        public const string PdfAssignerOrAdministrator = "PDF Assigner,Administrator";
    }
}
