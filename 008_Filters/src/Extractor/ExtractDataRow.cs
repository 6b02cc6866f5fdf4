/*
 * Holds one configured row of string cells: identifier, optional branch keys, title and quarantine
 * byte.
 */
using System;
using TemplateObjet;
using LoadResources;
using logger;
using TemplateObjet.ParamsControl;

using RepGestionSQL;
using System.Xml.Serialization;

namespace Filters.Extractor
{
	[Serializable]
	public class ExtractDataRow
	{
		public string[] DataRow;

		public ExtractDataRow()
		{
		}

		public ExtractDataRow(params string[] args)
		{
			DataRow = args;
		}
	}
}
