// Stand-in for InTheHand.Data.Adoce, the ADOCE wrapper over Pocket Access databases: here the
// databases are SQLite files, read and written through Mono.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Mono.Data.Sqlite;

namespace InTheHand.Data.Adoce
{
	public enum LockType
	{
		ReadOnly = 1,
		Pessimistic = 2,
		Optimistic = 3,
		BatchOptimistic = 4
	}

	/// <summary>
	/// A database file.
	/// </summary>
	public class AdoceConnection
	{
		internal SqliteConnection cn;

		public void Open(string fileName)
		{
			cn = new SqliteConnection("Data Source=" + fileName);
			cn.Open();
		}

		/// <summary>
		/// Runs one or more statements that return no rows.
		/// </summary>
		public void Execute(string sql)
		{
			using (SqliteCommand cmd = new SqliteCommand(sql, cn))
				cmd.ExecuteNonQuery();
		}

		public void Close()
		{
			cn.Close();
		}
	}

	/// <summary>
	/// One column of the recordset's current row.
	/// </summary>
	public class Field
	{
		private Recordset rs;
		private int col;

		internal Field(Recordset rs, int col)
		{
			this.rs = rs;
			this.col = col;
		}

		public object Value
		{
			get { return rs.rows[rs.pos][col]; }
			set { rs.rows[rs.pos][col] = value; }
		}

		public override string ToString()
		{
			return Convert.ToString(Value, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// The columns of the current row, by position or by name without regard to case.
	/// </summary>
	public class Fields
	{
		private Recordset rs;

		internal Fields(Recordset rs)
		{
			this.rs = rs;
		}

		public Field this[int index]
		{
			get { return new Field(rs, index); }
		}

		public Field this[string name]
		{
			get
			{
				int i = Array.FindIndex(rs.names, n => string.Compare(n, name, true) == 0);
				if (i < 0) throw new IndexOutOfRangeException(name);
				return new Field(rs, i);
			}
		}
	}

	/// <summary>
	/// The rows of a query, or of a whole table opened with CommandType.TableDirect; only such a
	/// table can be changed, row by row with Update.
	/// </summary>
	public class Recordset : IDisposable
	{
		internal List<object[]> rows = new List<object[]>();
		internal string[] names = new string[0];
		internal int pos;
		private List<long> rowids = new List<long>();
		private AdoceConnection cn;
		private string table;
		private bool open;

		public Recordset()
		{
			Fields = new Fields(this);
		}

		public Fields Fields { get; private set; }

		public int State
		{
			get { return (int)(open ? ConnectionState.Open : ConnectionState.Closed); }
		}

		public void Open(string sql, AdoceConnection cn)
		{
			Read(sql, cn, 0);
		}

		public void Open(string table, AdoceConnection cn, LockType lockType, CommandType commandType)
		{
			this.table = table;
			Read("SELECT rowid, * FROM " + table, cn, 1);
		}

		/// <summary>
		/// Reads all rows; with skip 1 the first column is the row's id, kept for Update.
		/// </summary>
		private void Read(string sql, AdoceConnection cn, int skip)
		{
			this.cn = cn;
			rows.Clear();
			rowids.Clear();
			using (SqliteCommand cmd = new SqliteCommand(sql, cn.cn))
			using (SqliteDataReader r = cmd.ExecuteReader())
			{
				names = new string[r.FieldCount - skip];
				for (int i = 0; i < names.Length; i++) names[i] = r.GetName(i + skip);
				while (r.Read())
				{
					object[] row = new object[names.Length];
					for (int i = 0; i < row.Length; i++) row[i] = r.GetValue(i + skip);
					rows.Add(row);
					rowids.Add(skip == 1 ? r.GetInt64(0) : 0);
				}
			}
			pos = 0;
			open = true;
		}

		public int Count
		{
			get { return rows.Count; }
		}

		public bool EOF
		{
			get { return pos >= rows.Count; }
		}

		public void MoveFirst()
		{
			pos = 0;
		}

		public void MoveNext()
		{
			pos++;
		}

		/// <summary>
		/// Begins a new row at the end; Update writes it to the table.
		/// </summary>
		public void AddNew()
		{
			object[] row = new object[names.Length];
			for (int i = 0; i < row.Length; i++) row[i] = DBNull.Value;
			rows.Add(row);
			rowids.Add(0);
			pos = rows.Count - 1;
		}

		/// <summary>
		/// Writes the current row back to its table, or adds the row AddNew began.
		/// </summary>
		public void Update()
		{
			if (table == null) throw new InvalidOperationException("Only a table opened with TableDirect can be updated.");
			using (SqliteCommand cmd = new SqliteCommand(cn.cn))
			{
				string[] p = new string[names.Length];
				for (int i = 0; i < names.Length; i++)
				{
					p[i] = "@p" + i;
					cmd.Parameters.AddWithValue(p[i], rows[pos][i]);
				}
				if (rowids[pos] == 0)
				{
					cmd.CommandText = "INSERT INTO " + table + " (" + string.Join(",", names) + ") VALUES (" + string.Join(",", p) + ")";
					cmd.ExecuteNonQuery();
					cmd.CommandText = "SELECT last_insert_rowid()";
					rowids[pos] = (long)cmd.ExecuteScalar();
				}
				else
				{
					string[] set = new string[names.Length];
					for (int i = 0; i < names.Length; i++) set[i] = names[i] + "=" + p[i];
					cmd.CommandText = "UPDATE " + table + " SET " + string.Join(",", set) + " WHERE rowid=@id";
					cmd.Parameters.AddWithValue("@id", rowids[pos]);
					cmd.ExecuteNonQuery();
				}
			}
		}

		public void Close()
		{
			open = false;
		}

		public void Dispose()
		{
			Close();
		}
	}
}
