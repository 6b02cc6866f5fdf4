/*
 * Names one table and field for a category; the two-argument constructor lowercases both, and
 * ToString joins them, so ("Orders","Shop") gives "orders.shop".
 */
using System;
using TemplateObjet;
using LoadResources;
using logger;
using TemplateObjet.ParamsControl;

using RepGestionSQL;

namespace Filters.Extractor
{
	[Serializable]
	public class ExtractFieldInfos : SerializableXml<ExtractFieldInfos>
	{
		public string Table = "";
		public string Field = "";
		public string ExField = "";
		public string MappedBySubQuery = "";
		public string[] ExceptionsTables;

		public ExtractFieldInfos(string t, string f)
		{
			Table = t.ToLower();
			Field = f.ToLower();
		}

		public ExtractFieldInfos()
		{
		}

		public override string ToString()
		{
			return Table + "." + Field;
		}
	}
}
