/*
 * Describes a table by its target type: TableName is that type's name, or an empty string when
 * none is set, and TableType returns the same type as TargetTable.
 */
using System;
using System.Collections.Generic;

namespace PELTAVIK.COM.ArsenalDB
{
	public class TableInfo : DBInfo
	{
		public TableInfo() => TargetTable = null;

		/// <summary>
		/// 目標Table，可Insert，Update，Delete
		/// </summary>
		public Type TargetTable
		{
			get;
			set;
		}

		/// <summary>
		/// 輔助table，可update與select(lookup)
		/// </summary>
		public Type BackTable { get; set; }

		public string TableName
		{
			get
			{
				if (TargetTable == null)
					return "";

				return TargetTable.Name;
			}
		} 

		public Type TableType => TargetTable;

		public Dictionary<string, object> DBMeta { get; set; }
	}
}
