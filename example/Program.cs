// The library's example: a caller's DataConsumer bound to an XML file in XmlDataProvider's format,
// grouped by one column with the other columns aggregated by their default methods.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SysaVo.WinForms.Data;

namespace Example
{
	class SalesReport : DataConsumer
	{
		protected override Control BindingControl { get { return null; } }

		protected override string DataMember { get { return null; } }

		// A grid would read again here; the report is read once, when it is set up.
		protected override void OnDataChanged(object sender, ListChangedEventArgs e)
		{
		}

		protected override void OnReadData()
		{
			DataFieldCollection fields = GetDataFields();
			DataField[] columns = fields.Cast<DataField>().Where(f => f.Visible).ToArray();
			Console.WriteLine(string.Join("\t", columns.Select(f => f.DisplayName)));
			foreach (object row in GetItems(fields))
				Console.WriteLine(string.Join("\t", columns.Select(f => f.FormatValue(f.GetValue(row)))));
		}
	}

	static class Program
	{
		static int Main(string[] args)
		{
			string file = args.Length > 0 ? args[0] : System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sales.xml");
			string groupBy = args.Length > 1 ? args[1] : "Region";

			var xml = new XmlDataProvider();
			xml.Load(file);
			var report = new SalesReport { DataSource = xml };
			report.FillFromSchema();

			DataField group = report.DataFields[groupBy];
			if (group == null)
			{
				Console.Error.WriteLine("No column named " + groupBy);
				return 1;
			}
			var analysis = new AnalysisDataTransformer();
			analysis.Grouping.Add(group);
			report.Transformers.Add(analysis);
			report.ReadData();
			return 0;
		}
	}
}
