/*
 * Produces the XML view that lists the image files of one directory. GetView first builds a new
 * <directory> document of the folder's images through Utils.ReadDirectoryFiles. It then runs that
 * document through the embedded stylesheet chosen by the view mode, and passes the directory's URL
 * as the baseUrl parameter. The base constructor sets QueryPath and QueryDirInfo before this
 * constructor body runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Aras.Client.Core.ImageBrowser
{
    internal class DirectoryFilesViewer : ImageBrowserViewer
    {
        private readonly ViewMode _pViewMode;
        private readonly string _pDirUrl;

        public DirectoryFilesViewer(string applicationPath, string path, ViewMode viewMode)
            : base(applicationPath, path)
        {
            _pViewMode = viewMode;
            // Two levels up plus the query path: for example, QueryPath "images/icons" gives
            // "../../images/icons", which the stylesheets receive as baseUrl.
            _pDirUrl = string.Format(CultureInfo.InvariantCulture, "../../{0}", QueryPath);
        }

        protected override XmlDocument GetDataSource()
        {
            var xdResult = new XmlDocument();
            xdResult.LoadXml("<directory/>");
            Utils.ReadDirectoryFiles(QueryDirInfo, xdResult.DocumentElement);
            return xdResult;
        }

        public override XmlDocument GetView()
        {
            var parametrs = new Dictionary<string, string>
            {
                {"baseUrl", _pDirUrl}
            };

            XmlDocument view;
            switch (_pViewMode)
            {
                case ViewMode.Details:
                    view = TransformData(GetDataSource(), "Aras.Client.ImageBrowser.DetailsFilesView.xslt", parametrs);
                    break;

                case ViewMode.Icons:
                    view = TransformData(GetDataSource(), "Aras.Client.ImageBrowser.IconsFilesView.xslt", parametrs);
                    break;

                // Reached for any value other than the two listed, such as an integer cast to
                // ViewMode; no view is returned then.
                default:
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.CurrentCulture, "ViewMode.{0} not supported", _pViewMode));
            }

            return view;
        }
    }
}
