/*
 * A separator-delimited item path split into a category path and a final name. Setting Path
 * validates it and recomputes both parts. Setting Name keeps the category and rebuilds the path.
 * The two-argument constructor validates the parts and joins them. The category keeps its trailing
 * separator, for example "/Shapes/" for "/Shapes/Cube".
 */
using System;

namespace Zenrovik.UModeler.UI.ViewModels
{
    public class ItemName
    {
        private string name;
        private string path;

        #region Constructors.
        public ItemName(string path)
        {
            this.Path = path;
        }

        public ItemName(string categoryPath, string name)
        {
            this.MakePathCore(categoryPath, name);
        }
        #endregion Constructors.

        #region Public Methods.

        /// <summary>
        /// Prefixes the root separator and joins the parts: Create("Shapes", "Cube") gives
        /// "/Shapes/Cube".
        /// </summary>
        public static ItemName Create(params string[] names)
        {
            return new ItemName($"{PathUtility.Separator}{string.Join(PathUtility.Separator, names)}");
        }

        public override string ToString()
        {
            return this.path ?? string.Empty;
        }
        #endregion Public Methods.

        #region Public Properties.
        public string Path
        {
            get
            {
                return this.path;
            }
            set
            {
                NameValidator.ValidateItemPath(value);

                this.path = value;
                // Splits at the last separator: "/Shapes/Cube" gives CategoryPath "/Shapes/" and
                // name "Cube". With no separator the index is -1, the category comes out empty and
                // falls back to the root.
                int index = value.LastIndexOf(PathUtility.SeparatorChar);
                this.CategoryPath = value.Substring(0, index + 1);
                if (this.CategoryPath == string.Empty)
                {
                    this.CategoryPath = PathUtility.Separator;
                }

                this.name = value.Substring(index + 1);
            }
        }

        public string CategoryPath { get; private set; }


        public string CategoryName
        {
            get
            {
                if (CategoryPath == PathUtility.Separator)
                {
                    return string.Empty;
                }
                // Drops one leading and one trailing separator: "/Shapes/" gives "Shapes" and
                // "/A/B/" gives "A/B", while the root gives an empty string.
                return CategoryPath.Substring(PathUtility.Separator.Length, CategoryPath.Length - (PathUtility.Separator.Length * 2));
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
                this.path = MakePath(this.CategoryPath, this.name);
            }
        }

        public string[] Segments
        {
            get
            {
                // Empty entries are removed, so "/Shapes/Cube" yields Shapes and Cube without a
                // leading empty segment.
                return this.path.Split(new[] { PathUtility.SeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
        #endregion

        #region Public Operators.

        public static implicit operator string(ItemName itemName)
        {
            return itemName.path;
        }
        #endregion Public Operators.

        #region Internal Methods.

        internal static string MakePath(string categoryPath, string name)
        {
            NameValidator.ValidateCategoryPath(categoryPath);
            NameValidator.ValidateName(name);
            // Concatenates without inserting a separator, so categoryPath is expected to end with
            // one already.
            return categoryPath + name;
        }
        #endregion Internal Methods.


        #region Private Methods.

        private void MakePathCore(string categoryPath, string name)
        {
            NameValidator.ValidateCategoryPath(categoryPath);
            NameValidator.ValidateName(name);
            this.CategoryPath = categoryPath;
            this.name = name;
            this.path = categoryPath + name;
        }
        #endregion Private Methods.
    }
}
