/*
 * Defines a small ticket schema with owners, statuses and notes, mapped to tables through Table,
 * Column, Collection and ParentKey attributes, and tests the data layer on it. Each test writes
 * schema.sql and seed.sql into a new temporary directory, points
 * ServerApplication.AppDataDirectory there and resets DBProvider. Dispose restores the old
 * directory, resets again and deletes the files. The tests cover the component life cycle from add
 * to delete, queries built from common IDs and nested or free-form operatives through DataSource,
 * SqlBuilder and collection loads, and nested transactions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.TestData;
using Xunit;

namespace Welririx.TestData
{
	/// <summary>
	/// Stored as its integer value in TTICKET.PRIORITY; the round-trip test reads High back raw as
	/// 2.
	/// </summary>
	public enum Priority
	{
		None = 0,
		Low = 1,
		High = 2
	}

	public interface IOwner : IComponent
	{
		int OwnerKey { get; set; }
		string Name { get; set; }
	}

	public interface IStatus : IComponent
	{
		string Code { get; set; }
		string Name { get; set; }
	}

	public interface ITicket : IComponent
	{
		int TicketKey { get; set; }
		string TicketNumber { get; set; }
		DateTime Expires { get; set; }
		Priority Priority { get; set; }
		bool Active { get; set; }
		double Amount { get; set; }
		IOwner Owner { get; set; }
		IStatus Status { get; set; }
		INoteCollection Notes { get; }
	}

	public interface INote : IComponent
	{
		int NoteKey { get; set; }
		ITicket Ticket { get; set; }
		string Text { get; set; }
	}

	public interface INoteCollection : IComponentCollection
	{
		/// <summary>
		/// The parent ticket key by which the collection loads its notes.
		/// </summary>
		int Ticket { get; set; }
	}

	[Table("TOWNER")]
	public class Owner : Component, IOwner
	{
		[Column("OWNERKEY", Key = true, Identity = true)]
		public int OwnerKey { get; set; }

		[Column("NAME")]
		public string Name { get; set; }
	}

	[Table("TSTATUS")]
	public class Status : Component, IStatus
	{
		[Column("CODE", Key = true)]
		public string Code { get; set; }

		[Column("NAME")]
		public string Name { get; set; }
	}

	[Table("TTICKET")]
	public class Ticket : Component, ITicket
	{
		[Column("TICKETKEY", Key = true, Identity = true)]
		public int TicketKey { get; set; }

		[Column("TICKETNO")]
		public string TicketNumber { get; set; }

		[Column("EXPIRES")]
		public DateTime Expires { get; set; }

		[Column("PRIORITY")]
		public Priority Priority { get; set; }

		[Column("ACTIVE")]
		public bool Active { get; set; }

		[Column("AMOUNT")]
		public double Amount { get; set; }

		/// <summary>
		/// A sub-component column: OWNERKEY holds the owner's key, and loading fills Owner from
		/// TOWNER, name included.
		/// </summary>
		[Column("OWNERKEY")]
		public IOwner Owner { get; set; }

		/// <summary>
		/// Holds the status code; a ticket saved without a status writes a single blank, which
		/// matches no TSTATUS row, so that Status stays unloaded.
		/// </summary>
		[Column("STATUS")]
		public IStatus Status { get; set; }

		/// <summary>
		/// "Ticket" matches the NoteCollection property marked ParentKey, through which the notes
		/// load by ticket key.
		/// </summary>
		[Welririx.Core.Business.Collection("Ticket")]
		public INoteCollection Notes { get; set; }
	}

	[Table("TNOTE")]
	public class Note : Component, INote
	{
		[Column("NOTEKEY", Key = true, Identity = true)]
		public int NoteKey { get; set; }

		[Column("TICKETKEY")]
		public ITicket Ticket { get; set; }

		[Column("TEXT")]
		public string Text { get; set; }
	}

	public class NoteCollection : ComponentCollection<INote>, INoteCollection
	{
		/// <summary>
		/// Maps to TNOTE.TICKETKEY, so Load with only this set returns the notes of one ticket.
		/// </summary>
		[ParentKey("TICKETKEY")]
		public int Ticket { get; set; }
	}
}

namespace Welririx.CDR.CodeEnforcement.Tests
{
	/// <summary>
	/// The data layer of the platform stand-in over a tiny schema of its own.
	/// </summary>
	public class DataLayerTests : IDisposable
	{
		private const string Family = "TestData";
		private readonly string m_Dir;
		private readonly string m_OldAppData;

		public DataLayerTests()
		{
			// A GUID-named directory keeps each test's database files apart.
			m_Dir = Path.Combine(Path.GetTempPath(), "dltest-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_Dir);
			File.WriteAllText(Path.Combine(m_Dir, "schema.sql"),
				"CREATE TABLE TOWNER (OWNERKEY INTEGER PRIMARY KEY, NAME TEXT);\n" +
				"CREATE TABLE TSTATUS (CODE TEXT PRIMARY KEY, NAME TEXT);\n" +
				"CREATE TABLE TTICKET (TICKETKEY INTEGER PRIMARY KEY, TICKETNO TEXT, EXPIRES TEXT, PRIORITY INTEGER, ACTIVE INTEGER, AMOUNT REAL, OWNERKEY INTEGER, STATUS TEXT);\n" +
				"CREATE TABLE TNOTE (NOTEKEY INTEGER PRIMARY KEY, TICKETKEY INTEGER, TEXT TEXT);\n");
			// Owner 2 has tickets 2 to 4 and owner 3 has ticket 5. Ticket 2 has no expiry, ticket
			// 3 expires far ahead with a blank status, and ticket 4 has long expired and is
			// CLOSED. Ticket 2 has two notes and ticket 3 has one; the filter traces below rest on
			// these rows.
			File.WriteAllText(Path.Combine(m_Dir, "seed.sql"),
				"INSERT INTO TOWNER VALUES (2, 'Ann'), (3, 'Bob');\n" +
				"INSERT INTO TSTATUS VALUES ('OPEN', 'Open'), ('CLOSED', 'Closed');\n" +
				"INSERT INTO TTICKET VALUES (2, 'T-2', NULL, 2, 1, 1.5, 2, 'OPEN');\n" +
				"INSERT INTO TTICKET VALUES (3, 'T-3', '2999-01-01 00:00:00', 1, 0, 0, 2, ' ');\n" +
				"INSERT INTO TTICKET VALUES (4, 'T-4', '2000-01-01 00:00:00', 1, 1, 0, 2, 'CLOSED');\n" +
				"INSERT INTO TTICKET VALUES (5, 'T-5', NULL, 1, 1, 0, 3, 'OPEN');\n" +
				"INSERT INTO TNOTE VALUES (2, 2, 'call back'), (3, 2, 'visited'), (4, 3, 'called');\n");
			// The old directory is kept so Dispose can put it back, and Reset follows the switch
			// here and again in Dispose.
			m_OldAppData = ServerApplication.AppDataDirectory;
			ServerApplication.AppDataDirectory = m_Dir;
			DBProvider.Reset();
		}

		public void Dispose()
		{
			ServerApplication.AppDataDirectory = m_OldAppData;
			DBProvider.Reset();
			Directory.Delete(m_Dir, true);
		}

		private static T New<T>() where T : class
		{
			// Components are made with a null user.
			return ServerApplication.NewComponent<T>(null);
		}

		[Fact]
		public void ComponentRoundTripWithSubComponentAndCollection()
		{
			ITicket ticket = New<ITicket>();
			// A new component comes with sub-components and a collection already made, and with
			// string properties of "" rather than null.
			Assert.NotNull(ticket.Owner);
			Assert.NotNull(ticket.Notes);
			Assert.Equal("", ticket.TicketNumber);

			ticket.TicketNumber = "T-NEW";
			ticket.Priority = Priority.High;
			ticket.Active = true;
			ticket.Amount = 2.25;
			ticket.Expires = new DateTime(2031, 5, 6, 7, 8, 9);
			ticket.Owner.OwnerKey = 3;
			Assert.True(ticket.Add().IsSuccess);
			// TICKETKEY is an INTEGER PRIMARY KEY, so SQLite gives the next key after the seed's
			// highest, 5, and Add writes it back to the component.
			Assert.Equal(6, ticket.TicketKey);

			INote note = New<INote>();
			note.Ticket.TicketKey = ticket.TicketKey;
			note.Text = "first";
			Assert.True(note.Add().IsSuccess);

			DataTable raw = DBProvider.Current.Query("SELECT STATUS, EXPIRES, PRIORITY FROM TTICKET WHERE TICKETKEY = @p0", 6);
			// The unset Status is stored as a single space, the date as yyyy-MM-dd HH:mm:ss text,
			// and the enum as an integer that SQLite returns as a long.
			Assert.Equal(" ", raw.Rows[0]["STATUS"]);
			Assert.Equal("2031-05-06 07:08:09", raw.Rows[0]["EXPIRES"]);
			Assert.Equal(2L, raw.Rows[0]["PRIORITY"]);

			ITicket loaded = New<ITicket>();
			loaded.PrimaryKey = 6;
			// With ProcessCollectionsRecursively set, LoadByKey also fills Notes, and each note's
			// Ticket comes back loaded.
			loaded.ProcessCollectionsRecursively = true;
			Result res = loaded.LoadByKey();
			Assert.True(res.IsSuccess && !res.IsNoDataFound);
			Assert.True(loaded.IsLoaded);
			Assert.Equal("T-NEW", loaded.TicketNumber);
			Assert.Equal(Priority.High, loaded.Priority);
			Assert.True(loaded.Active);
			Assert.Equal(2.25, loaded.Amount);
			Assert.Equal(new DateTime(2031, 5, 6, 7, 8, 9), loaded.Expires);
			Assert.Equal("Bob", loaded.Owner.Name);
			Assert.Equal(" ", loaded.Status.Code);
			// No TSTATUS row has the code " ", so Status keeps the code but is not loaded.
			Assert.False(loaded.Status.IsLoaded);
			Assert.Equal(1, loaded.Notes.Count);
			INote first = (INote)loaded.Notes[0];
			Assert.Equal("first", first.Text);
			Assert.Equal(6, first.Ticket.TicketKey);
			Assert.True(first.Ticket.IsLoaded);

			// Load() by the properties that are set; Update; then Delete.
			ITicket byNumber = New<ITicket>();
			byNumber.TicketNumber = "T-5";
			byNumber.Owner.OwnerKey = 3;
			// The number and owner key together match ticket 5, whose NULL EXPIRES reads as
			// NullDefault.DateTimeDefault.
			Assert.False(byNumber.Load().IsNoDataFound);
			Assert.Equal(5, byNumber.TicketKey);
			Assert.Equal(NullDefault.DateTimeDefault, byNumber.Expires);
			Assert.Equal("Open", byNumber.Status.Name);

			loaded.Status.Code = "CLOSED";
			// DateTimeDefault is written back as NULL, the reverse of the read above.
			loaded.Expires = NullDefault.DateTimeDefault;
			Assert.True(loaded.Update().IsSuccess);
			Assert.Equal(DBNull.Value, DBProvider.Current.Scalar("SELECT EXPIRES FROM TTICKET WHERE TICKETKEY = 6"));
			Assert.Equal("CLOSED", DBProvider.Current.Scalar("SELECT STATUS FROM TTICKET WHERE TICKETKEY = 6"));

			// Clear resets keys, strings, collections and the loaded flag.
			loaded.Clear();
			Assert.Equal(0, loaded.TicketKey);
			Assert.Equal("", loaded.TicketNumber);
			Assert.Equal(0, loaded.Notes.Count);
			Assert.False(loaded.IsLoaded);

			ITicket gone = New<ITicket>();
			gone.TicketKey = 6;
			Assert.True(gone.Delete().IsSuccess);
			Result missing = gone.LoadByKey();
			// A missing row is no failure: the result is a success that reports IsNoDataFound,
			// both for the deleted key and for key 1, which was never seeded.
			Assert.True(missing.IsSuccess && missing.IsNoDataFound);
			gone.TicketKey = 1;
			Assert.True(gone.LoadByKey().IsNoDataFound);

			// The collection loads by its parent key alone, too.
			INoteCollection notes = New<INoteCollection>();
			notes.Ticket = 2;
			Assert.False(notes.Load().IsNoDataFound);
			Assert.Equal(2, notes.Count);
			notes.Ticket = 4;
			// Ticket 4 has no notes, so the load reports no data.
			Assert.True(notes.Load().IsNoDataFound);
		}

		[Fact]
		public void CommonIdsJoinAndNestedOperativesFilter()
		{
			// Owner Ann, (expiry later than today or unset), not (closed or blank status).
			DBOperativeCollection where = new DBOperativeCollection();
			where.Add(new IDOperativeByCommonID(Family, "Ticket.Owner.Name", ComparisonOperator.Equal, "Ann"));
			// In each nest the first Concatinator joins the inner operatives and the second joins
			// the group to the outer filter, with Not negating the status group.
			DBOperativeCollection expiry = new DBOperativeCollection();
			expiry.Add<ITicket>(x => x.Expires > DateTime.Today);
			// Comparing with a null DateTime? matches the NULL EXPIRES column.
			expiry.Add<ITicket>(x => x.Expires == (DateTime?)null);
			where.Add(new IDOpNestCollection(expiry, Concatinator.Or, Concatinator.And));
			DBOperativeCollection status = new DBOperativeCollection();
			status.Add(new IDOperativeByCommonID(Family, "Ticket.Status.Code", ComparisonOperator.Equal, "CLOSED"));
			// "Ticket.Status" compares the ticket's own STATUS column, which is how the blank
			// code, absent from TSTATUS, is matched.
			status.Add(new IDOperativeByCommonID(Family, "Ticket.Status", ComparisonOperator.Equal, " "));
			where.Add(new IDOpNestCollection(status, Concatinator.Or, Concatinator.Not));

			// Of the named owner's tickets, 2 has no expiry and is OPEN, so it passes; 3 passes
			// the expiry test but has a blank status; 4 has expired and is CLOSED. Only ticket 2
			// remains.
			DBOperativeCollection select = new DBOperativeCollection();
			select.Add(new IDOperativeByCommonID(Family, "Ticket.TicketKey"));
			select.Add(new IDOperativeByCommonID(Family, "Ticket.Owner.OwnerKey"));
			select.Add(new IDOperativeByCommonID(Family, "Ticket.Owner.Name"));
			select.Add(new IDOperativeByCommonID(Family, "Ticket.Status.Name"));

			SchemaLoader loader = ServerApplication.GetSchemaLoader(DBProvider.Current);
			CDBSchema schema = null;
			// The schema starts from the ticket-owner path and grows by the status path; the
			// unknown path fails but leaves the schema usable for the query.
			Assert.True(loader.GenerateSchemaByCommonID(Family, "Ticket.Owner", ref schema).IsSuccess);
			Assert.True(loader.AddToSchemaByCommonID(Family, "Ticket.Status", ref schema).IsSuccess);
			Assert.False(loader.AddToSchemaByCommonID(Family, "Ticket.NoSuchThing", ref schema).IsSuccess);
			DataSource ds = new DataSource();
			ds.Init(schema, DBProvider.Current);
			DataSetPager pager = null;
			Result res = ds.Select_AsSingleTable(select, where, null, ref pager);
			Assert.True(res.IsSuccess, res.Description);
			DataTablePager table = pager.Tables[0];
			// Both joined tables have a NAME column, so the second one selected comes back as
			// NAME_2.
			Assert.Equal(new[] { "TICKETKEY", "OWNERKEY", "NAME", "NAME_2" }, ColumnNames(table));
			Assert.Equal(1, table.Rows.Count);
			Assert.Equal(2, (int)table.Rows[0]["TICKETKEY"]);
			Assert.Equal("Ann", table.Rows[0]["NAME"]);
			Assert.Equal("Open", table.Rows[0]["NAME_2"]);

			// Through a collection, with Like (prefix), NotInTbl, free-form SQL and an order.
			SqlBuilder builder = new SqlBuilder(DBProvider.Current);
			builder.InitializeQuery();
			DBOperativeCollection byNote = new DBOperativeCollection();
			byNote.Add(new IDOperativeByCommonID(Family, "Ticket.Notes.Text", ComparisonOperator.Like, "call"));
			byNote.Add(new IDOperativeByCommonID(Family, "Ticket.TicketKey", ComparisonOperator.NotInTbl, new List<int> { 5, 6 }));
			byNote.Add(new IDOpFreeForm("TTICKET.PRIORITY > 0"));
			// Notes starting with "call" are on tickets 2 and 3, neither of which is excluded by
			// key or by priority, so two rows come back in ticket-number order.
			builder.SetAllWhereOperatives(byNote);
			builder.AddTableToQuery(Family, "Ticket");
			builder.AddSelectColumn(Family, "Ticket.TicketNumber");
			builder.AddSelectColumn(Family, "Ticket.Notes.Text");
			builder.AddOrderBy(Family, "Ticket.TicketNumber");
			Assert.True(builder.ExecuteSql(out pager).IsSuccess);
			table = pager.Tables[0];
			Assert.Equal(2, table.Rows.Count);
			Assert.Equal("T-2", table.Rows[0]["TICKETNO"]);
			Assert.Equal("call back", table.Rows[0]["TEXT"]);
			Assert.Equal("T-3", table.Rows[1]["TICKETNO"]);

			// A collection of items loaded by operatives through their sub-component.
			INoteCollection notes = New<INoteCollection>();
			DBOperativeCollection first = new DBOperativeCollection();
			// The three collections given to Load are, in order, the table to read, the filter and
			// the sort.
			first.Add(new IDOperative(Family, "TNOTE"));
			DBOperativeCollection annOnly = new DBOperativeCollection();
			annOnly.Add(new IDOperativeByCommonID(Family, "Note.Ticket.Owner.Name", ComparisonOperator.Equal, "Ann"));
			DBOperativeCollection order = new DBOperativeCollection();
			order.Add(new IDOperativeByCommonID(Family, "Note.Text"));
			// The named owner's tickets hold three notes; sorted by text they run "call back",
			// "called", "visited", so the second note belongs to ticket 3.
			Assert.True(notes.Load(first, annOnly, order).IsSuccess);
			Assert.Equal(3, notes.Count);
			Assert.Equal("call back", ((INote)notes[0]).Text);
			Assert.Equal("T-3", ((INote)notes[1]).Ticket.TicketNumber);

			ITicket ticket = New<ITicket>();
			DBOperativeCollection closed = new DBOperativeCollection();
			// Only ticket 4 is CLOSED.
			closed.Add(new IDOperativeByCommonID(Family, "Ticket.Status.Code", ComparisonOperator.EqualTo, "CLOSED"));
			Assert.False(ticket.Load(closed).IsNoDataFound);
			Assert.Equal(4, ticket.TicketKey);
		}

		[Fact]
		public void RolledBackTransactionLeavesRowsUnchanged()
		{
			ITicket ticket = New<ITicket>();
			ticket.TicketKey = 2;
			Assert.False(ticket.LoadByKey().IsNoDataFound);

			// Transactions nest: the unnamed one commits into the named outer one, whose rollback
			// then undoes both the update and the added note.
			Assert.True(ticket.BeginTransaction("outer").IsSuccess);
			Assert.True(ticket.BeginTransaction().IsSuccess);
			ticket.TicketNumber = "CHANGED";
			Assert.True(ticket.Update().IsSuccess);
			INote note = New<INote>();
			note.Ticket.TicketKey = 2;
			note.Text = "gone";
			Assert.True(note.Add().IsSuccess);
			Assert.True(ticket.CommitTransaction().IsSuccess);
			Assert.True(ticket.RollBackTransaction("outer").IsSuccess);

			ITicket again = New<ITicket>();
			again.TicketKey = 2;
			again.LoadByKey();
			Assert.Equal("T-2", again.TicketNumber);
			// Three notes, the seed's count; COUNT(*) comes back as a long.
			Assert.Equal(3L, DBProvider.Current.Scalar("SELECT COUNT(*) FROM TNOTE"));
		}

		/// <summary>
		/// Column names in table order, for comparing with an expected array.
		/// </summary>
		private static string[] ColumnNames(DataTable table)
		{
			List<string> names = new List<string>();
			foreach (DataColumn c in table.Columns)
			{
				names.Add(c.ColumnName);
			}
			return names.ToArray();
		}
	}
}
