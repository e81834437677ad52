/*
 * Holds insert and update column dictionaries and hands both to the callback supplied at
 * construction when Update runs; with a null callback Update does nothing.
 */
using System.Collections.Generic;

namespace PELTAVIK.COM.ArsenalDB
{
	public class SystemColumnInfo
	{
		private readonly DE_Update _updateInst;
		public SystemColumnInfo(DE_Update i_deu)
		{
			_updateInst = i_deu;
		}

		public Dictionary<string, object> InsertData { get; set; }

		public Dictionary<string ,object> UpdateData { get; set; }

		public delegate void DE_Update(Dictionary<string, object> i_dicInsertData, Dictionary<string, object> i_dicUpdateData);
		public void Update()
		{
			_updateInst?.Invoke(InsertData ,UpdateData);
		}
	}
}
