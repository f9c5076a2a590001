/*
 * Runs GIntddav, GIntsext, GIntInit and the procedure wrapper gspg_bucgetreqid against the
 * PostgreSQL database whose connection string GDatabase supplies. The constructor seeds two
 * external systems before each test. Each test uses fresh random external ids, so rows left by
 * earlier runs don't collide. The tests cover saving and looking up links between internal and
 * external ids, the choice of procedures by database version, argument checks, transactions and
 * GException error codes.
 */
using System;
using Npgsql;
using Telvovio.General;
using Telvovio.Int.Interface;
using Telvovio.Int.Server;
using Telvovio.Support.Database;
using Xunit;

namespace Telvovio.Int.Tests
{
  /// <summary>Database jobs against the PostgreSQL of scripts/pg.sh (settings in App.config).</summary>
  [Collection("VAS")]
  public class GIntDatabaseTests
  {
    public GIntDatabaseTests()
    {
      // EXT1 is active and EXT0 is inactive. ON CONFLICT DO NOTHING keeps rows from an earlier
      // test or run instead of failing on them.
      Sql("INSERT INTO vas.intsext VALUES ('EXT1', 100, 'active'), ('EXT0', 0, 'inactive') ON CONFLICT DO NOTHING");
    }

    /// <summary>
    /// Each statement runs on a connection of its own, separate from the one GDatabase uses.
    /// </summary>
    private static void Sql(string sql)
    {
      using (var oConnection = new NpgsqlConnection(GDatabase.ConnectionString))
      {
        oConnection.Open();
        new NpgsqlCommand(sql, oConnection).ExecuteNonQuery();
      }
    }

    /// <summary>
    /// The id is twelve hex digits of a new Guid.
    /// </summary>
    private static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 12);

    private static int Code(Exception ex) => ((GException)ex).ErrorCode;

    [Fact]
    public void NewGetUpdateAndTryGetVazba()
    {
      GIntddav oLogic = new GIntddav();
      string sExt = NewId();
      // The external id is given with spaces around it and later found without them, so it is
      // trimmed before saving.
      oLogic.IntNewVazba("INT-1", " " + sExt + " ", SegmentEnum.Ixb, "EXT1");
      Assert.Equal("INT-1", oLogic.IntGetVazba(sExt, SegmentEnum.Ixb, "EXT1").Value);
      // The segment can also be given as the text IXB/@ and the external system as null. The
      // lookup with a null system then finds the updated link.
      oLogic.IntUpdateVazba("INT-2", sExt, "IXB/@", null);
      Assert.Equal("INT-2", oLogic.IntTryGetVazba(sExt, true, SegmentEnum.Ixb, (GString)null).Value);
      Assert.True(oLogic.IntTryGetVazba(NewId(), SegmentEnum.Ixb, "EXT1").IsNull);
      // IntTryGetVazba gives a null value for an unknown id, while IntGetVazba throws.
      Assert.Equal(23200002, Code(Assert.Throws<GException>(() => oLogic.IntGetVazba(NewId(), SegmentEnum.Ixb, "EXT1"))));
    }

    [Fact]
    public void OlderDatabaseTakesTheLProcedures()
    {
      // Version 382.9 makes GIntddav use the L procedures. The finally block restores 383.0, so
      // later VAS tests, which don't run in parallel with this one, see the newer version again.
      Sql("UPDATE vas.verze_db SET major = 382, minor = 9");
      try
      {
        GIntddav oLogic = new GIntddav();
        string sExt = NewId();
        oLogic.IntSaveVazba("INT-L", sExt, "ESU/@", "EXT1", true, false);
        Assert.Equal("INT-L", oLogic.IntGetVazba(sExt, SegmentEnum.Esu, "EXT1").Value);
        Assert.True(oLogic.IntTryGetVazba(NewId(), SegmentEnum.Esu, "EXT1").IsNull);
        // Saving the same external id a second time is refused with the procedure's message.
        Assert.Contains("already exists", Assert.Throws<GException>(() => oLogic.IntSaveVazba("INT-L", sExt, "ESU/@", "EXT1", true, false)).LongMessage);
      }
      finally
      {
        Sql("UPDATE vas.verze_db SET major = 383, minor = 0");
      }
    }

    [Fact]
    public void ArgumentsAreRefusedBeforeTheDatabase()
    {
      GIntddav oLogic = new GIntddav();
      // An empty external id is refused with GArgumentNullException, and the two lookups give
      // different codes.
      Assert.Equal(23400004, Code(Assert.Throws<GArgumentNullException>(() => oLogic.IntTryGetVazba("", SegmentEnum.Ixb, "EXT1"))));
      Assert.Equal(23400003, Code(Assert.Throws<GArgumentNullException>(() => oLogic.IntGetVazba("", true, SegmentEnum.Ixb, "EXT1"))));
      // With false as the second argument, the given id comes back unchanged, even for the
      // unregistered NOWHERE.
      Assert.Equal("G-7", oLogic.IntGetVazba("G-7", false, SegmentEnum.Ixb, "NOWHERE").Value);
      // Both lookups refuse an id of 101 characters, each with its own code.
      Assert.Equal(23200001, Code(Assert.Throws<GException>(() => oLogic.IntGetVazba(new string('x', 101), false, SegmentEnum.Ixb, "EXT1"))));
      Assert.Equal(23200004, Code(Assert.Throws<GException>(() => oLogic.IntTryGetVazba(new string('x', 101), false, SegmentEnum.Ixb, "EXT1"))));
    }

    [Fact]
    public void SavesAreRefusedWithTheProcedureText()
    {
      GIntddav oLogic = new GIntddav();
      string sExt = NewId();
      // An unregistered external system is refused, and LongMessage carries the procedure's own
      // text.
      GException oUnknown = Assert.Throws<GException>(() => oLogic.IntNewVazba("INT-3", sExt, SegmentEnum.Fun, "NOWHERE"));
      Assert.Equal(24100003, oUnknown.ErrorCode);
      Assert.Contains("NOWHERE is not registered", oUnknown.LongMessage);
      oLogic.IntNewVazba("INT-3", sExt, SegmentEnum.Fun, "EXT1");
      Assert.Contains("already exists", Assert.Throws<GException>(() => oLogic.IntNewVazba("INT-4", sExt, SegmentEnum.Fun, "EXT1")).LongMessage);
      Assert.Contains("does not exist", Assert.Throws<GException>(() => oLogic.IntUpdateVazba("INT-4", NewId(), SegmentEnum.Fun, "EXT1")).LongMessage);
    }

    [Fact]
    public void WithoutNewTransactionTheCallersRollbackUndoesTheSave()
    {
      GIntddav oLogic = new GIntddav();
      string sExt = NewId();
      GDatabase oDatabase = GDatabase.ActiveDatabase;
      // The test opens its own transaction on the active database.
      oDatabase.BeginTransaction();
      // Passing false keeps the save in the caller's transaction. The lookup with false then sees
      // the uncommitted link.
      oLogic.IntNewVazba("INT-5", sExt, SegmentEnum.Pod, "EXT1", false);
      Assert.Equal("INT-5", oLogic.IntGetVazba(sExt, SegmentEnum.Pod, "EXT1", false).Value);
      // After the rollback and disconnect, a later lookup finds nothing.
      oDatabase.Rollback();
      oDatabase.Disconnect();
      Assert.True(oLogic.IntTryGetVazba(sExt, SegmentEnum.Pod, "EXT1").IsNull);
    }

    [Fact]
    public void ExistujeExterniSystemAsksForActivity()
    {
      GIntsext oLogic = new GIntsext();
      // With true, only an active system counts. With false, any registered system does, and an
      // unknown one never does.
      Assert.True(oLogic.ExistujeExterniSystem("EXT1", true));
      Assert.False(oLogic.ExistujeExterniSystem("EXT0", true));
      Assert.True(oLogic.ExistujeExterniSystem("EXT0", false));
      Assert.False(oLogic.ExistujeExterniSystem("NOWHERE", false));
    }

    [Fact]
    public void IntInitvalRecordsARegisteredSystemOnly()
    {
      // A registered but inactive system is accepted, while an unregistered one is refused with
      // its own code.
      new GIntInit().IntInitval((GString)"EXT0");
      GException oError = Assert.Throws<GException>(() => new GIntInit().IntInitval((GString)"NOWHERE"));
      Assert.Equal(23200015, oError.ErrorCode);
      Assert.Contains("NOWHERE is not registered", oError.LongMessage);
    }

    [Fact]
    public void BucGetReqIdGivesHigherIds()
    {
      // Each call builds the procedure, sets its five inputs, runs it and reads the output
      // v_req_id.
      Func<int> oNewId = () =>
      {
        gspg_bucgetreqid oProc = new gspg_bucgetreqid(GDatabase.ActiveDatabase);
        oProc.SetInParams("LIC", "12345678", "UCS", "UUS", "TEST");
        oProc.Execute();
        return oProc.v_req_id.Value;
      };
      // Two consecutive calls must return strictly increasing ids.
      Assert.True(oNewId() < oNewId());
    }
  }
}
