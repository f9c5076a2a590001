/*
 * Declares the interfaces for links between external and internal identifiers, for initialising
 * the external system and for checking external systems, plus the segment list. Most operations
 * come in overload pairs, one taking SegmentEnum and one taking a segment string, each with and
 * without a newTransaction flag. The host picks the enum form when the segment text names a
 * defined member, and the string form otherwise.
 */
using Telvovio.General;

namespace Telvovio.Int.Interface
{
  /// <summary>Rozhraní vazeb mezi externími a interními identifikátory.</summary>
  public interface IGIntddav
  {
    /// <summary>
    /// There are two lookup shapes. The subject shape takes idSubjektu with an externiId flag; the
    /// external shape takes only idExterni. The host chooses the subject shape when it gets exactly
    /// four arguments, and the IntTryGetVazba overloads follow the same layout.
    /// </summary>
    GString IntGetVazba(GString idSubjektu, bool externiId, SegmentEnum idSegmentu, GString ixsExt);
    GString IntGetVazba(GString idSubjektu, bool externiId, SegmentEnum idSegmentu, GString ixsExt, bool newTransaction);
    GString IntGetVazba(GString idSubjektu, bool externiId, string idSegmentu, GString ixsExt);
    GString IntGetVazba(GString idSubjektu, bool externiId, string idSegmentu, GString ixsExt, bool newTransaction);
    GString IntGetVazba(GString idExterni, SegmentEnum idSegmentu, GString ixsExt);
    GString IntGetVazba(GString idExterni, SegmentEnum idSegmentu, GString ixsExt, bool newTransaction);
    GString IntGetVazba(GString idExterni, string idSegmentu, GString ixsExt);
    GString IntGetVazba(GString idExterni, string idSegmentu, GString ixsExt, bool newTransaction);
    GString IntTryGetVazba(GString idSubjektu, bool externiId, SegmentEnum idSegmentu, GString ixsExt);
    GString IntTryGetVazba(GString idSubjektu, bool externiId, SegmentEnum idSegmentu, GString ixsExt, bool newTransaction);
    GString IntTryGetVazba(GString idSubjektu, bool externiId, string idSegmentu, GString ixsExt);
    GString IntTryGetVazba(GString idSubjektu, bool externiId, string idSegmentu, GString ixsExt, bool newTransaction);
    GString IntTryGetVazba(GString idExterni, SegmentEnum idSegmentu, GString ixsExt);
    GString IntTryGetVazba(GString idExterni, SegmentEnum idSegmentu, GString ixsExt, bool newTransaction);
    GString IntTryGetVazba(GString idExterni, string idSegmentu, GString ixsExt);
    GString IntTryGetVazba(GString idExterni, string idSegmentu, GString ixsExt, bool newTransaction);
    /// <summary>
    /// This variant returns a GInt16 and gives the internal id through an out parameter, and it
    /// exists only with a string segment.
    /// </summary>
    GInt16 IntGetVazba(GString idExterni, string idSegmentu, GString ixsExt, out GString idInterni);
    GInt16 IntGetVazba(GString idExterni, string idSegmentu, GString ixsExt, out GString idInterni, bool newTransaction);
    void IntNewVazba(GString idInterni, GString idExterni, SegmentEnum idSegmentu, GString ixsExt);
    void IntNewVazba(GString idInterni, GString idExterni, SegmentEnum idSegmentu, GString ixsExt, bool newTransaction);
    void IntUpdateVazba(GString idInterni, GString idExterni, SegmentEnum idSegmentu, GString ixsExt);
    void IntUpdateVazba(GString idInterni, GString idExterni, SegmentEnum idSegmentu, GString ixsExt, bool newTransaction);
    void IntNewVazba(GString idInterni, GString idExterni, string idSegmentu, GString ixsExt);
    void IntNewVazba(GString idInterni, GString idExterni, string idSegmentu, GString ixsExt, bool newTransaction);
    void IntUpdateVazba(GString idInterni, GString idExterni, string idSegmentu, GString ixsExt);
    void IntUpdateVazba(GString idInterni, GString idExterni, string idSegmentu, GString ixsExt, bool newTransaction);
    /// <summary>
    /// IntSaveVazba takes newRecord and update flags instead of separate methods, and exists only
    /// with a string segment.
    /// </summary>
    void IntSaveVazba(GString idInterni, GString idExterni, string idSegmentu, GString ixsExt, bool newRecord, bool update);
    void IntSaveVazba(GString idInterni, GString idExterni, string idSegmentu, GString ixsExt, bool newRecord, bool update, bool newTransaction);
  }

  /// <summary>Rozhraní inicializace externího systému relace.</summary>
  public interface IGIntInit
  {
    void IntInitval();
    void IntInitval(GString ixsExt);
    void IntInitval(bool newTransaction);
    void IntInitval(GString ixsExt, bool newTransaction);
  }

  /// <summary>Rozhraní externích systémů (INTSEXT).</summary>
  public interface IGIntsext
  {
    /// <summary>
    /// The first overload names its system parameter ixp, while the overload with newTransaction
    /// names it ixsExt.
    /// </summary>
    bool ExistujeExterniSystem(GString ixp, bool aktivni);
    bool ExistujeExterniSystem(GString ixsExt, bool aktivni, bool newTransaction);
  }

  /// <summary>Segmenty, ke kterým se vážou externí identifikátory (viz GIntddav.SegmentString).</summary>
  public enum SegmentEnum
  {
    /// <summary>
    /// Numeric values follow declaration order from Esu as 0, and the host also accepts numeric
    /// segment text. Inserting a member or reordering the list shifts the number every later member
    /// answers to; appending at the end keeps existing numbers.
    /// </summary>
    Esu, Ixb, Ginsfun, Ginspod, Wflspid, Upr, Sdh, Fun, Orj, Ref, Wfldprj, Eva, Evz,
    Evn, Evf, Evv, Evd, Evl, Sip, Adv, PkrPop, PkrPof, PkrRof, PkrPvp, Star, Pod
  }
}
