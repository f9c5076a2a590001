using System;
using System.Reflection;
using Telvovio.General;
using Telvovio.General.ApplicationServer;
using Telvovio.Int.Interface;
using Telvovio.Support.Database;
using Telvovio.Support.Database.SPE;

namespace Telvovio.Int.Server
{
  /// <summary>
  /// Objektová reprezentace aplikační logiky interní knihovny, která je určena pro vazby "datových věd".
  /// </summary>
  public class GIntddav: GAppLogic, IGIntddav
  {
    #region Konstanty
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment ZWFLSPID
    /// </summary>
    protected const string m_csSegWflspid="ZWFLSPID/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment ZGINSFUN
    /// </summary>
    protected const string m_csSegGinsfun="ZGINSFUN/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment IXB
    /// </summary>
    protected const string m_csSegIxb="IXB/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment ESU
    /// </summary>
    protected const string m_csSegEsu="ESU/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment UPR
    /// </summary>
    protected const string m_csSegUpr="UPR/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment ZGINSPOD
    /// </summary>
    protected const string m_csSegGinspod="ZGINSPOD/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment SDH
    /// </summary>
    protected const string m_csSegSdh="SDH/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment FUN
    /// </summary>
    protected const string m_csSegFun="FUN/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment ORJ
    /// </summary>
    protected const string m_csSegOrj="ORJ/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment REF
    /// </summary>
    protected const string m_csSegRef="REF/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment ZWFLDPRJ
    /// </summary>
    protected const string m_csSegWfldprj="ZWFLDPRJ/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment EVA
    /// </summary>
    protected const string m_csSegEva="EVA/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment EVZ
    /// </summary>
    protected const string m_csSegEvz="EVZ/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment EVN
    /// </summary>
    protected const string m_csSegEvn="EVN/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment EVF
    /// </summary>
    protected const string m_csSegEvf="EVF/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment EVV
    /// </summary>
    protected const string m_csSegEvv="EVV/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment EVD
    /// </summary>
    protected const string m_csSegEvd="EVD/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment EVL
    /// </summary>
    protected const string m_csSegEvl="EVL/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment SIP
    /// </summary>
    protected const string m_csSegSip="SIP/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment ADV
    /// </summary>
    protected const string m_csSegAdv="ADV/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment PKR-POP
    /// </summary>
    protected const string m_csSegPkrPop="PKR-POP/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment PKR-POF
    /// </summary>
    protected const string m_csSegPkrPof="PKR-POF/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment PKR-ROF
    /// </summary>
    protected const string m_csSegPkrRof="PKR-ROF/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment PKR-PVP
    /// </summary>
    protected const string m_csSegPkrPvp="PKR-PVP/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment STAR
    /// </summary>
    protected const string m_csSegStar="STAR/@";
    /// <summary>
    /// Index elementu SDP (SIP):ZGINDSP/@(jméno elementu/záznamu v dávce včetně zavináče), který připouští vícenásobný vzestupný (owner) segment POD
    /// </summary>
    protected const string m_csSegPod="POD/@";
    #endregion Konstanty
    //--------------------------------------------------------------------------------------
    #region ThisAssembly
    /// <summary>
    /// Vrátí <see cref="Assembly"/> tohoto objektu.
    /// </summary>
    private static Assembly ThisAssembly
    {
      get
      {
        return typeof(GIntddav).Assembly;
      }
    }
    #endregion ThisAssembly
    //--------------------------------------------------------------------------------------
    #region Konstruktory
    /// <summary>
    /// Inicializuje novou instanci třídy <see cref="GIntddav"/>.
    /// </summary>
    public GIntddav(): base()
    {
    }
    #endregion Konstruktory
    //--------------------------------------------------------------------------------------
    #region IGIntddav: Ext<->Int Id correlation
    /// <summary>
    /// Vrátí odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci.
    /// K dispozici jsou vstupní hodnoty externí/aplikační identifikátor a identifikátor segmentu (kam externí identifikátor patří a pro jaký se bude přiřazovat
    /// odpovídající interní ID). K dispozici je i eXtra systém identifikátor klienta (eXtra adresář). Pokud je požadovaný identifikátor nedostupný, dojde
    /// k vyvolání interní výjimky. Jistotu u nového záznamu poskytuje provedení uložení nového vztahu <see cref="IntNewVazba(Telvovio.General.GString,Telvovio.General.GString,SegmentEnum,Telvovio.General.GString)"/>,
    /// v závažnějších případech i v rámci uložení samotného záznamu - volaného z aplikace, pokud je uložení přímo z aplikace. Informace o tom doplnit do dokumentace aplikace.
    /// </summary>
    /// <param name="idSubjektu">Vstupní hodnoty externí/aplikační identifikátor.</param>
    /// <param name="externiId">Zda idSubjektu je z externího systému/aplikace nebo globální identifikátor datové vědy.</param>
    /// <param name="idSegmentu">Výčtový typ identifikátoru segmentu záznamu s požadovaným interním identifikátorem, k němuž se vztáhne vstupní identif. eXTRA Id zpracovaného dokumentu (typ <see cref="SegmentEnum"/>). Jednotlivé typy jsou shodné s elementy a jejích cestami v dávce SDP.</param>
    /// <param name="ixsExt">Externí/aplikační systém identifikátor, který lze obdržet z databáze z eXtra.vas.INTSEXT.IXS_EXT. Lze poskytnout <c>null</c> a použije se výchozí hodnota s možností dodatečného překladu ve sdíleném adresáři.</param>
    /// <returns>Odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci nebo výjimka, pokud takový externí identifikátor není definován.</returns>
    public GString IntGetVazba(GString idSubjektu, bool externiId, SegmentEnum idSegmentu, GString ixsExt)
    {
      // The overload without a transaction flag always opens its own transaction; callers already
      // inside a transaction must pass false explicitly.
      return IntGetVazba(idSubjektu, externiId, idSegmentu, ixsExt, true);
    }
    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public GString IntGetVazba(GString idSubjektu, bool externiId, SegmentEnum idSegmentu, GString ixsExt, bool newTransaction)
    {
      // The enum is turned into its segment string first, so an enum value without a mapping in
      // SegmentString fails here before any database work.
      return IntGetVazba(idSubjektu, externiId, SegmentString(idSegmentu), ixsExt, newTransaction);
    }
    /// <summary>
    /// Vrátí odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci.
    /// K dispozici jsou vstupní hodnoty externí/aplikační identifikátor a identifikátor segmentu (kam externí identifikátor patří a pro jaký se bude přiřazovat
    /// odpovídající interní ID). K dispozici je i eXtra systém identifikátor klienta (eXtra adresář). Pokud je požadovaný identifikátor nedostupný, dojde
    /// k vyvolání interní výjimky. Jistotu u nového záznamu poskytuje provedení uložení nového vztahu <see cref="IntNewVazba(Telvovio.General.GString,Telvovio.General.GString,SegmentEnum,Telvovio.General.GString)"/>,
    /// v závažnějších případech i v rámci uložení samotného záznamu - volaného z aplikace, pokud je uložení přímo z aplikace. Informace o tom doplnit do dokumentace aplikace.
    /// </summary>
    /// <param name="idSubjektu">Vstupní hodnoty externí/aplikační identifikátor.</param>
    /// <param name="externiId">Zda idSubjektu je z externího systému/aplikace nebo globální identifikátor datové vědy.</param>
    /// <param name="idSegmentu">Výčtový typ identifikátoru segmentu záznamu s požadovaným interním identifikátorem, k němuž se vztáhne vstupní identif. eXTRA Id zpracovaného dokumentu (typ <see cref="SegmentEnum"/>). Jednotlivé typy jsou shodné s elementy a jejích cestami v dávce SDP.</param>
    /// <param name="ixsExt">Externí/aplikační systém identifikátor, který lze obdržet z databáze z eXtra.vas.INTSEXT.IXS_EXT. Lze poskytnout <c>null</c> a použije se výchozí hodnota s možností dodatečného překladu ve sdíleném adresáři.</param>
    /// <returns>Odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci nebo výjimka, pokud takový externí identifikátor není definován.</returns>
    public GString IntGetVazba(GString idSubjektu, bool externiId, string idSegmentu, GString ixsExt)
    {
      return IntGetVazba(idSubjektu, externiId, idSegmentu, ixsExt, true);
    }
    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public GString IntGetVazba(GString idSubjektu, bool externiId, string idSegmentu, GString ixsExt, bool newTransaction)
    {
      // Both a null reference and a GString holding no value are rejected, unlike IntTryGetVazba,
      // which rejects only a null reference.
      if (idSubjektu == null || idSubjektu.IsNullOrEmpty)
      {
        throw new GArgumentNullException(23400003, "idSubjektu");
      }
      else
      {
        // Only external identifiers go through the database lookup; a global identifier is
        // returned as it is, without checking that a link exists.
        if (externiId)
        {
          return IntGetVazba(idSubjektu, idSegmentu, ixsExt, newTransaction);
        }
        else
        {
          // A global identifier longer than 100 characters is refused because the internal
          // identifier buffer used by the lookups is created with length 100.
          if (idSubjektu.Value.Length > 100)
          {
            throw new GException(23200001, ThisAssembly, idSubjektu.BaseValueTrimmed);
          }
          else
          {
            // A clone is returned so that the caller cannot change the passed identifier through
            // the result.
            return (GString)idSubjektu.Clone();
          }
        }
      }
    }
    /// <summary>
    /// Vrátí odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci.
    /// K dispozici jsou vstupní hodnoty externí/aplikační identifikátor a identifikátor segmentu (kam externí identifikátor patří a pro jaký se bude přiřazovat
    /// odpovídající interní ID). K dispozici je i eXtra systém identifikátor (hodnota externí identifikátor klienta ze systému eXtra). Pokud je požadovaný identifikátor nedostupný, dojde
    /// k vyvolání interní výjimky. Jistotu u nového záznamu poskytuje provedení uložení nového vztahu <see cref="IntNewVazba(Telvovio.General.GString,Telvovio.General.GString,SegmentEnum,Telvovio.General.GString)"/>,
    /// v závažnějších případech i v rámci uložení samotného záznamu - volaného z aplikace, pokud je uložení přímo z aplikace. Informace o tom doplnit do dokumentace aplikace.
    /// </summary>
    /// <param name="idExterni">Vstupní hodnoty externí/aplikační identifikátor.</param>
    /// <param name="idSegmentu">Výčtový typ identifikátoru segmentu záznamu s požadovaným interním identifikátorem, k němuž se vztáhne vstupní identif. eXtra datové vědy (typ <see cref="SegmentEnum"/>). Jednotlivé typy jsou shodné s elementy a jejích cestami v dávce SDP.</param>
    /// <param name="ixsExt">Externí/aplikační systém identifikátor, který lze obdržet z databáze z eXtra.vas.INTSEXT.IXS_EXT. Lze poskytnout <c>null</c> a použije se výchozí hodnota s možností dodatečného překladu ve sdíleném adresáři.</param>
    /// <returns>Odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci nebo výjimka, pokud takový externí identifikátor není definován.</returns>
    public GString IntGetVazba(GString idExterni, SegmentEnum idSegmentu, GString ixsExt)
    {
      return IntGetVazba(idExterni, idSegmentu, ixsExt, true);
    }
    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public GString IntGetVazba(GString idExterni, SegmentEnum idSegmentu, GString ixsExt, bool newTransaction)
    {
      return IntGetVazba(idExterni, SegmentString(idSegmentu), ixsExt, newTransaction);
    }
    /// <summary>
    /// Vrátí odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci.
    /// K dispozici jsou vstupní hodnoty externí/aplikační identifikátor a identifikátor segmentu (kam externí identifikátor patří a pro jaký se bude přiřazovat
    /// odpovídající interní ID). K dispozici je i eXtra systém identifikátor (hodnota externí identifikátor klienta ze systému eXtra). Pokud je požadovaný identifikátor nedostupný, dojde
    /// k vyvolání interní výjimky. Jistotu u nového záznamu poskytuje provedení uložení nového vztahu <see cref="IntNewVazba(Telvovio.General.GString,Telvovio.General.GString,SegmentEnum,Telvovio.General.GString)"/>,
    /// v závažnějších případech i v rámci uložení samotného záznamu - volaného z aplikace, pokud je uložení přímo z aplikace. Informace o tom doplnit do dokumentace aplikace.
    /// </summary>
    /// <param name="idExterni">Vstupní hodnoty externí/aplikační identifikátor.</param>
    /// <param name="idSegmentu">Výčtový typ identifikátoru segmentu záznamu s požadovaným interním identifikátorem, k němuž se vztáhne vstupní identif. eXtra datové vědy (typ <see cref="SegmentEnum"/>). Jednotlivé typy jsou shodné s elementy a jejích cestami v dávce SDP.</param>
    /// <param name="ixsExt">Externí/aplikační systém identifikátor, který lze obdržet z databáze z eXtra.vas.INTSEXT.IXS_EXT. Lze poskytnout <c>null</c> a použije se výchozí hodnota s možností dodatečného překladu ve sdíleném adresáři.</param>
    /// <returns>Odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci nebo výjimka, pokud takový externí identifikátor není definován.</returns>
    public GString IntGetVazba(GString idExterni, string idSegmentu, GString ixsExt)
    {
      return IntGetVazba(idExterni, idSegmentu, ixsExt, true);
    }
    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public GString IntGetVazba(GString idExterni, string idSegmentu, GString ixsExt, bool newTransaction)
    {
      GString idInterni;
      GInt16 vysl=IntGetVazba(idExterni, idSegmentu, ixsExt, out idInterni, newTransaction);
      // Result 2 means no internal id is stored for this external id, and it gets its own error so
      // callers can tell a missing link from a faulty request.
      if (vysl.BaseValue==2)
      {
        throw new GException(23200002, ThisAssembly, idExterni.BaseValueTrimmed);
      }
      else
      {
        // Any result other than 1 or 2 is treated as a faulty request.
        if (vysl.BaseValue!=1)
        {
          throw new GException(23200003, ThisAssembly, idExterni.BaseValueTrimmed);
        }
      }
      return idInterni;
    }
    /// <summary>
    /// Vrátí odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci.
    /// K dispozici jsou vstupní hodnoty externí/aplikační identifikátor a identifikátor segmentu (kam externí identifikátor patří a pro jaký se bude přiřazovat
    /// odpovídající interní ID). K dispozici je i eXtra systém identifikátor (hodnota externí identifikátor klienta ze systému eXtra). Pokud je požadovaný identifikátor nedostupný, vrátí <see cref="GString.Null"/>.
    /// Jistotu u nového záznamu poskytuje provedení uložení nového vztahu <see cref="IntNewVazba(Telvovio.General.GString,Telvovio.General.GString,SegmentEnum,Telvovio.General.GString)"/>,
    /// v závažnějších případech i v rámci uložení samotného záznamu - volaného z aplikace, pokud je uložení přímo z aplikace. Informace o tom doplnit do dokumentace aplikace.
    /// </summary>
    /// <param name="idSubjektu">Vstupní hodnoty globální identifikátor.</param>
    /// <param name="externiId">Zda idSubjektu je z externího systému/aplikace nebo globální identifikátor datové vědy.</param>
    /// <param name="idSegmentu">Výčtový typ identifikátoru segmentu záznamu s požadovaným interním identifikátorem, k němuž se vztáhne vstupní identif. eXtra datové vědy (typ <see cref="SegmentEnum"/>). Jednotlivé typy jsou shodné s elementy a jejích cestami v dávce SDP.</param>
    /// <param name="ixsExt">Externí/aplikační systém identifikátor, který lze obdržet z databáze z eXtra.vas.INTSEXT.IXS_EXT. Lze poskytnout <c>null</c> a použije se výchozí hodnota s možností dodatečného překladu ve sdíleném adresáři.</param>
    /// <returns>Odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci nebo <see cref="GString.Null"/>, pokud takový externí identifikátor není definován.</returns>
    public GString IntTryGetVazba(GString idSubjektu, bool externiId, SegmentEnum idSegmentu, GString ixsExt)
    {
      return IntTryGetVazba(idSubjektu, externiId, idSegmentu, ixsExt, true);
    }
    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public GString IntTryGetVazba(GString idSubjektu, bool externiId, SegmentEnum idSegmentu, GString ixsExt, bool newTransaction)
    {
      return IntTryGetVazba(idSubjektu, externiId, SegmentString(idSegmentu), ixsExt, newTransaction);
    }
    /// <summary>
    /// Vrátí odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci. K dispozici jsou
    /// vstupní hodnoty externí identifikátor a identifikátor segmentu (kam externí identiifkátor patří a pro jaký se bude přiřazovat
    /// odpovídající interní ID). K dispozici je i eXtra systém identifikátor (hodnota externí identifikátor klienta ze systému eXtra). V případě, že požadovaný identifikátor
    /// nebude nalezen, je vráceno <c>null</c>. Jistotu u nového záznamu poskytuje provedení uložení nového vztahu <see cref="IntNewVazba(Telvovio.General.GString,Telvovio.General.GString,SegmentEnum,Telvovio.General.GString)"/>,
    /// v závažnějších případech i v rámci uložení samotného záznamu - volaného z aplikace, pokud je uložení přímo z aplikace. Informace o tom doplnit do dokumentace aplikace.
    /// </summary>
    /// <param name="idSubjektu">Vstupní hodnoty externí/aplikační identifikátor.</param>
    /// <param name="externiId">Zda idSubjektu je z externího systému/aplikace nebo globální identifikátor datové vědy.</param>
    /// <param name="idSegmentu">Výčtový typ identifikátoru segmentu záznamu s požadovaným interním identifikátorem, k němuž se vztáhne vstupní identif. eXtra datové vědy (typ <see cref="SegmentEnum"/>). Jednotlivé typy jsou shodné s elementy a jejích cestami v dávce SDP.</param>
    /// <param name="ixsExt">Externí/aplikační systém identifikátor, který lze obdržet z databáze z eXtra.vas.INTSEXT.IXS_EXT. Lze poskytnout <c>null</c> a použije se výchozí hodnota s možností dodatečného překladu ve sdíleném adresáři.</param>
    /// <returns>Odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci nebo <c>null</c>, pokud takový externí identifikátor
    /// není definován.</returns>
    public GString IntTryGetVazba(GString idSubjektu, bool externiId, string idSegmentu, GString ixsExt)
    {
      return IntTryGetVazba(idSubjektu, externiId, idSegmentu, ixsExt, true);
    }
    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public GString IntTryGetVazba(GString idSubjektu, bool externiId, string idSegmentu, GString ixsExt, bool newTransaction)
    {
      // Only a null reference is rejected here; an empty GString with externiId true still reaches
      // the lookup, which rejects it there.
      if (idSubjektu==null)
      {
        throw new GArgumentNullException(23400005, "idSubjektu");
      }
      else
      {
        if (externiId)
        {
          return IntTryGetVazba(idSubjektu, idSegmentu, ixsExt, newTransaction);
        }
        else
        {
          // The same 100-character limit as in IntGetVazba applies, so a global identifier that is
          // too long throws even in the Try variant instead of returning Null.
          if (idSubjektu.Value.Length>100)
          {
            throw new GException(23200004, 23200001, ThisAssembly, idSubjektu.BaseValueTrimmed);
          }
          else
          {
            return (GString)idSubjektu.Clone();
          }
        }
      }
    }
    /// <summary>
    /// Vrátí odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci.
    /// K dispozici jsou vstupní hodnoty externí identifikátor a identifikátor segmentu (kam externí identiifkátor patří a pro jaký se bude přiřazovat
    /// odpovídající interní ID). K dispozici je i eXtra systém identifikátor (hodnota externí identifikátor klienta ze systému eXtra). V případě, že požadovaný identifikátor
    /// nebude nalezen, je vráceno <c>null</c>. Jistotu u nového záznamu poskytuje provedení uložení nového vztahu <see cref="IntNewVazba(Telvovio.General.GString,Telvovio.General.GString,SegmentEnum,Telvovio.General.GString)"/>,
    /// v závažnějších případech i v rámci uložení samotného záznamu - volaného z aplikace, pokud je uložení přímo z aplikace. Informace o tom doplnit do dokumentace aplikace.
    /// </summary>
    /// <param name="idExterni">Vstupní hodnoty externí identifikátor.</param>
    /// <param name="idSegmentu">Výčtový typ identifikátoru segmentu záznamu s požadovaným interním identifikátorem, k němuž se vztáhne vstupní identif. eXtra datové vědy (typ <see cref="SegmentEnum"/>). Jednotlivé typy jsou shodné s elementy a jejích cestami v dávce SDP.</param>
    /// <param name="ixsExt">Externí/aplikační systém identifikátor, který lze obdržet z databáze z eXtra.vas.INTSEXT.IXS_EXT. Lze poskytnout <c>null</c> a použije se výchozí hodnota s možností dodatečného překladu ve sdíleném adresáři.</param>
    /// <returns>Odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci nebo <c>null</c>, pokud takový externí identifikátor
    /// není definován.</returns>
    public GString IntTryGetVazba(GString idExterni, SegmentEnum idSegmentu, GString ixsExt)
    {
      return IntTryGetVazba(idExterni, idSegmentu, ixsExt, true);
    }

    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public GString IntTryGetVazba(GString idExterni, SegmentEnum idSegmentu, GString ixsExt, bool newTransaction)
    {
      return IntTryGetVazba(idExterni, SegmentString(idSegmentu), ixsExt, newTransaction);
    }
    /// <summary>
    /// Vrátí odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci. K dispozici jsou vstupní
    /// hodnoty externí identifikátor a identifikátor segmentu (kam externí identiifkátor patří a pro jaký se bude přiřazovat
    /// odpovídající interní ID). K dispozici je i eXtra systém identifikátor (hodnota externí identifikátor klienta ze systému eXtra). V případě, že požadovaný identifikátor
    /// nebude nalezen, je vráceno <c>null</c>. Jistotu u nového záznamu poskytuje provedení uložení nového vztahu <see cref="IntNewVazba(Telvovio.General.GString,Telvovio.General.GString,SegmentEnum,Telvovio.General.GString)"/>,
    /// v závažnějších případech i v rámci uložení samotného záznamu - volaného z aplikace, pokud je uložení přímo z aplikace. Informace o tom doplnit do dokumentace aplikace.
    /// </summary>
    /// <param name="idExterni">Vstupní hodnoty externí identifikátor.</param>
    /// <param name="idSegmentu">Výčtový typ identifikátoru segmentu záznamu s požadovaným interním identifikátorem, k němuž se vztáhne vstupní identif. eXtra datové vědy (typ <see cref="SegmentEnum"/>). Jednotlivé typy jsou shodné s elementy a jejích cestami v dávce SDP.</param>
    /// <param name="ixsExt">Externí/aplikační systém identifikátor, který lze obdržet z databáze z eXtra.vas.INTSEXT.IXS_EXT. Lze poskytnout <c>null</c> a použije se výchozí hodnota s možností dodatečného překladu ve sdíleném adresáři.</param>
    /// <returns>Odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci nebo <c>null</c>, pokud takový externí identifikátor
    /// není definován.</returns>
    public GString IntTryGetVazba(GString idExterni, string idSegmentu, GString ixsExt)
    {
      return IntTryGetVazba(idExterni, idSegmentu, ixsExt, true);
    }
    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public GString IntTryGetVazba(GString idExterni, string idSegmentu, GString ixsExt, bool newTransaction)
    {
      GString idInterni;
      GInt16 vysl=IntGetVazba(idExterni, idSegmentu, ixsExt, out idInterni, newTransaction);
      // Both "not found" (2) and any error code from the procedure give GString.Null, so the
      // caller cannot tell them apart; exceptions from the database call still propagate.
      if (vysl.BaseValue!=1)
      {
        return GString.Null;
      }
      else
      {
        return idInterni;
      }
    }
    /// <summary>
    /// Vrátí odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci.
    /// K dispozici jsou vstupní hodnoty externí/aplikační identifikátor a identifikátor segmentu (kam externí identifikátor patří a pro jaký se bude přiřazovat
    /// odpovídající interní ID). K dispozici je i eXtra systém identifikátor (hodnota externí identifikátor klienta ze systému eXtra). Pokud je požadovaný identifikátor nedostupný, vrátí kód výsledku
    /// různý od 1. Jistotu u nového záznamu poskytuje provedení uložení nového vztahu <see cref="IntNewVazba(Telvovio.General.GString,Telvovio.General.GString,SegmentEnum,Telvovio.General.GString)"/>,
    /// v závažnějších případech i v rámci uložení samotného záznamu - volaného z aplikace, pokud je uložení přímo z aplikace. Informace o tom doplnit do dokumentace aplikace.
    /// </summary>
    /// <param name="idExterni">Vstupní hodnoty externí identifikátor.</param>
    /// <param name="idSegmentu">Výčtový typ identifikátoru segmentu záznamu s požadovaným interním identifikátorem, k němuž se vztáhne vstupní identif. eXtra datové vědy (typ <see cref="SegmentEnum"/>). Jednotlivé typy jsou shodné s elementy a jejích cestami v dávce SDP.</param>
    /// <param name="ixsExt">Externí/aplikační systém identifikátor, který lze obdržet z databáze z eXtra.vas.INTSEXT.IXS_EXT. Lze poskytnout <c>null</c> a použije se výchozí hodnota s možností dodatečného překladu ve sdíleném adresáři.</param>
    /// <param name="idInterni">Odpovídající interní/databázový identifikátor do interní stromové struktury datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci.</param>
    /// <returns>1=v pořádku nalezen ID; 2=není uloženo id_int pro specifikované id_ext; jiná hodnota=chyba v požadavku.</returns>
    public GInt16 IntGetVazba(GString idExterni, string idSegmentu, GString ixsExt, out GString idInterni)
    {
      return IntGetVazba(idExterni, idSegmentu, ixsExt, out idInterni, true);
    }
    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public GInt16 IntGetVazba(GString idExterni, string idSegmentu, GString ixsExt, out GString idInterni, bool newTransaction)
    {
      // Validation comes before any database work, so bad arguments never open a transaction or
      // reinitialise the server context.
      if (idExterni==null || idExterni.IsNullOrEmpty)
      {
        throw new GArgumentNullException(23400004, "idExterni");
      }
      else
      {
        if (idSegmentu==null)
        {
          throw new GArgumentNullException(23400521, "idSegmentu");
        }
        else
        {
          // A missing system identifier falls back to the configured default; if that is empty
          // too, the call fails because the procedures need a system to scope the link.
          if (ixsExt==null || ixsExt.IsNullOrEmpty)
          {
            ixsExt=Configuration.IxsExt;
          }
          if (ixsExt==null || ixsExt.IsNullOrEmpty)
          {
            throw new GException(23200005, ThisAssembly);
          }
        }
      }
      idInterni=new GString(100);
      gspg_intgetvazba3 proc3Param=null;
      // Databases at version 383.0 or higher use the newer procedure; older ones use
      // gspg_intgetvazbal below. Both take the same inputs and give the same outputs.
      if (ServerContext.TestMinDbVersion(383, 0))
      {
        proc3Param=new gspg_intgetvazba3(Database);
        try
        {
          if (newTransaction)
          {
            // The server context is reinitialised only when this call owns the transaction, so an
            // enclosing transaction's context is left untouched.
            ReinitServerContext();
          }
          // The external id is sent with a leading "#" while the save procedures receive it
          // without one; the prefix must stay in step with what the lookup procedure expects.
          // Example: external id " 42 " is sent as "#42".
          proc3Param.SetInParams(SessionInfo.LogPorCislo, new GInt16(0), (GString)idSegmentu.Trim(), (GString)"#"+idExterni.Trimmed, ixsExt);
          proc3Param.Execute();
          if (newTransaction)
          {
            Database.Commit();
          }
        }
        catch (GFatalSplException fatalExc)
        {
          // Rollback happens on every failure even when newTransaction is false, which also undoes
          // the caller's outer transaction.
          Database.Rollback();
          throw new GException(24100005, 23200006, ThisAssembly, fatalExc, idExterni.Trimmed, idSegmentu.Trim(), ixsExt);
        }
        catch (GNonFatalSplException splExc)
        {
          Database.Rollback();
          throw new GException(24100006, 23200007, ThisAssembly, splExc, splExc.UserErrorText);
        }
        catch (Exception exc)
        {
          Database.Rollback();
          throw new GException(24100007, 23200006, ThisAssembly, exc, idExterni.Trimmed, idSegmentu.Trim(), ixsExt);
        }
        finally 
        {
          // The connection is released only when this call opened the transaction; under an outer
          // transaction the connection stays open for the caller.
          if (newTransaction)
          {
            CondDbDisconnect();
          }
        }
        // Output values are read only after a successful run; every failure path has already
        // thrown.
        idInterni=proc3Param.o_id_int.Trimmed;
        return proc3Param.o_vysl;
      }
      // Path for databases older than 383.0; the newer path always returns before reaching this
      // point.
      gspg_intgetvazbal procParam=new gspg_intgetvazbal(Database);
      try
      {
        if (newTransaction)
        {
          ReinitServerContext();
        }
        procParam.SetInParams(SessionInfo.LogPorCislo, new GInt16(0), (GString)idSegmentu.Trim(), (GString)"#"+idExterni.Trimmed, ixsExt);
        procParam.Execute();
        if (newTransaction)
        {
          Database.Commit();
        }
      }
      catch (GFatalSplException fatalExc)
      {
        Database.Rollback();
        throw new GException(23200006, ThisAssembly, fatalExc, idExterni.Trimmed, idSegmentu.Trim(), ixsExt);
      }
      catch (GNonFatalSplException splExc)
      {
        Database.Rollback();
        throw new GException(23200007, ThisAssembly, splExc, splExc.UserErrorText);
      }
      catch (Exception exc)
      {
        Database.Rollback();
        throw new GException(23200008, 23200006, ThisAssembly, exc, idExterni.Trimmed, idSegmentu.Trim(), ixsExt);
      }
      finally 
      {
        if (newTransaction)
        {
          CondDbDisconnect();
        }
      }
      idInterni=procParam.o_id_int.Trimmed;
      return procParam.o_vysl;
    }
    /// <summary>
    /// Uložení vztahu mezi externím identifikátorem a globálním. Využití ve vztazích např. pro sparování globálního id s externím IdExterni a Segmentem.
    /// </summary>
    /// <param name="idInterni">Vstupní/databázový identifikátor dat v interní stromové struktuře datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci.</param>
    /// <param name="idExterni">Externí/aplikační identifikátor, na který se má následně vazba projevit.</param>
    /// <param name="idSegmentu">Výčtový typ identifikátoru segmentu záznamu s požadovaným interním identifikátorem, k němuž se vztáhne vstupní identif. eXtra datové vědy (typ <see cref="SegmentEnum"/>). Jednotlivé typy jsou shodné s elementy a jejích cestami v dávce SDP.</param>
    /// <param name="ixsExt">Externí systém/aplikace, do které se bude ukládat vazba idInterni k idExterni.</param>
    public void IntNewVazba(GString idInterni, GString idExterni, SegmentEnum idSegmentu, GString ixsExt)
    {
      IntNewVazba(idInterni, idExterni, idSegmentu, ixsExt, true);
    }
    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public void IntNewVazba(GString idInterni, GString idExterni, SegmentEnum idSegmentu, GString ixsExt, bool newTransaction)
    {
      // A new link is saved with newRecord true and update false, so the procedure gets 10 for new
      // and 0 for update.
      IntSaveVazba(idInterni, idExterni, SegmentString(idSegmentu), ixsExt, true, false, newTransaction);
    }
    /// <summary>
    /// Aktualizace vztahu mezi externím identifikátorem a globálním. Využití ve vztazích např. pro sparování globálního id s externím IdExterni a Segmentem.
    /// </summary>
    /// <param name="idInterni">Vstupní/databázový identifikátor dat v interní stromové struktuře datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci.</param>
    /// <param name="idExterni">Externí/aplikační identifikátor, na který se má následně vazba projevit.</param>
    /// <param name="idSegmentu">Výčtový typ identifikátoru segmentu záznamu s požadovaným interním identifikátorem, k němuž se vztáhne vstupní identif. eXtra datové vědy (typ <see cref="SegmentEnum"/>). Jednotlivé typy jsou shodné s elementy a jejích cestami v dávce SDP.</param>
    /// <param name="ixsExt">Externí systém/aplikace, do které se bude ukládat vazba idInterni k idExterni.</param>
    public void IntUpdateVazba(GString idInterni, GString idExterni, SegmentEnum idSegmentu, GString ixsExt)
    {
      IntUpdateVazba(idInterni, idExterni, idSegmentu, ixsExt, true);
    }
    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public void IntUpdateVazba(GString idInterni, GString idExterni, SegmentEnum idSegmentu, GString ixsExt, bool newTransaction)
    {
      // An update passes newRecord false and update true, the reverse of IntNewVazba, so the
      // procedure gets 0 for new and 10 for update.
      IntSaveVazba(idInterni, idExterni, SegmentString(idSegmentu), ixsExt, false, true, newTransaction);
    }
    /// <summary>
    /// Uložení vztahu mezi externím identifikátorem a globálním. Využití ve vztazích např. pro sparování globálního id s externím IdExterni a Segmentem.
    /// </summary>
    /// <param name="idInterni">Vstupní/databázový identifikátor dat v interní stromové struktuře datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci.</param>
    /// <param name="idExterni">Externí/aplikační identifikátor, na který se má následně vazba projevit.</param>
    /// <param name="idSegmentu">Výčtový typ identifikátoru segmentu záznamu s požadovaným interním identifikátorem, k němuž se vztáhne vstupní identif. eXtra datové vědy (typ <see cref="SegmentEnum"/>). Jednotlivé typy jsou shodné s elementy a jejích cestami v dávce SDP.</param>
    /// <param name="ixsExt">Externí systém/aplikace, do které se bude ukládat vazba idInterni k idExterni.</param>
    public void IntNewVazba(GString idInterni, GString idExterni, string idSegmentu, GString ixsExt)
    {
      IntNewVazba(idInterni, idExterni, idSegmentu, ixsExt, true);
    }
    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public void IntNewVazba(GString idInterni, GString idExterni, string idSegmentu, GString ixsExt, bool newTransaction)
    {
      IntSaveVazba(idInterni, idExterni, idSegmentu, ixsExt, true, false, newTransaction);
    }
    /// <summary>
    /// Aktualizace vztahu mezi externím identifikátorem a globálním. Využití ve vztazích např. pro sparování globálního id s externím IdExterni a Segmentem.
    /// </summary>
    /// <param name="idInterni">Vstupní/databázový identifikátor dat v interní stromové struktuře datové vědy pro identifikaci následné hodnoty pro externí systém/aplikaci.</param>
    /// <param name="idExterni">Externí/aplikační identifikátor, na který se má následně vazba projevit.</param>
    /// <param name="idSegmentu">Výčtový typ identifikátoru segmentu záznamu s požadovaným interním identifikátorem, k němuž se vztáhne vstupní identif. eXtra datové vědy (typ <see cref="SegmentEnum"/>). Jednotlivé typy jsou shodné s elementy a jejích cestami v dávce SDP.</param>
    /// <param name="ixsExt">Externí systém/aplikace, do které se bude ukládat vazba idInterni k idExterni.</param>
    public void IntUpdateVazba(GString idInterni, GString idExterni, string idSegmentu, GString ixsExt)
    {
      IntUpdateVazba(idInterni, idExterni, idSegmentu, ixsExt, true);
    }
    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public void IntUpdateVazba(GString idInterni, GString idExterni, string idSegmentu, GString ixsExt, bool newTransaction)
    {
      IntSaveVazba(idInterni, idExterni, idSegmentu, ixsExt, false, true, newTransaction);
    }
    /// <summary>
    /// Public entry point where the caller sets the new and update flags; it always uses its own
    /// transaction.
    /// </summary>
    public void IntSaveVazba(GString idInterni, GString idExterni, string idSegmentu, GString ixsExt, bool newRecord, bool update)
    {
      IntSaveVazba(idInterni, idExterni, idSegmentu, ixsExt, newRecord, update, true);
    }
    /// <param name="newTransaction"> Pokud <c>true</c>, bude se volat a startovat nová transakce.
    /// <para> Pokud <c>false</c>, nová transakce se nebude startovat a je nutné, aby se starala o transakci nadřazená funkce, ze které je tato volána</para>
    /// </param>
    public void IntSaveVazba(GString idInterni, GString idExterni, string idSegmentu, GString ixsExt, bool newRecord, bool update, bool newTransaction)
    {
      // All of idInterni, idExterni and idSegmentu are required; an empty idSegmentu string is not
      // rejected here and is passed on trimmed.
      if (idInterni==null || idInterni.IsNullOrEmpty)
      {
        throw new GArgumentNullException(23400471, "idInterni");
      }
      else
      {
        if (idExterni == null || idExterni.IsNullOrEmpty)
        {
          throw new GArgumentNullException(23400519, "idExterni");
        }
        else
        {
          if (idSegmentu == null)
          {
            throw new GArgumentNullException(23400012, "idSegmentu");
          }
          else
          {
            // Same fallback to the configured external system as in the lookup, applied before the
            // database version check.
            if (ixsExt == null || ixsExt.IsNullOrEmpty)
            {
              ixsExt=Configuration.IxsExt;
            }
            if (ixsExt == null || ixsExt.IsNullOrEmpty)
            {
              throw new GException(23200009, 23200005, ThisAssembly);
            }
          }
        }
      }
      gspg_intsavevazba3 proc3Param=null;
      if (ServerContext.TestMinDbVersion(383, 0))
      {
        proc3Param=new gspg_intsavevazba3(Database);
        try
        {
          if (newTransaction)
          {
            ReinitServerContext();
          }
          // The flags are sent as 10 when true and 0 when false. The newer procedure takes two
          // extra parameters that are always sent as Null, between the flags and ixsExt.
          proc3Param.SetInParams(SessionInfo.LogPorCislo, new GInt16(0), (GString)idSegmentu.Trim(), idExterni.Trimmed, idInterni.Trimmed, newRecord ? new GInt16(10) : new GInt16(0), update ? new GInt16(10) : new GInt16(0), GInt16.Null, GInt16.Null, ixsExt, SessionInfo.IxsZmp);
          proc3Param.Execute();
          if (newTransaction)
          {
            Database.Commit();
          }
        }
        catch (GFatalSplException fatalExc)
        {
          Database.Rollback();
          throw new GException(24100002, 23200010, ThisAssembly, fatalExc, idExterni.BaseValueTrimmed, idInterni.BaseValueTrimmed);
        }
        catch (GNonFatalSplException splExc)
        {
          Database.Rollback();
          throw new GException(24100003, 23200007, ThisAssembly, splExc, splExc.UserErrorText);
        }
        catch (Exception exc)
        {
          Database.Rollback();
          throw new GException(24100004, 23200010, ThisAssembly, exc, idExterni.BaseValueTrimmed, idInterni.BaseValueTrimmed);
        }
        finally 
        {
          if (newTransaction)
          {
            CondDbDisconnect();
          }
        }
        // Returning here keeps the older procedure from also running after the newer one has
        // saved.
        return;
      }
      gspg_intsavevazbal procParam=new gspg_intsavevazbal(Database);
      try
      {
        if (newTransaction)
        {
          ReinitServerContext();
        }
        // The older procedure takes the same arguments except for the two Null parameters of the
        // newer one.
        procParam.SetInParams(SessionInfo.LogPorCislo, new GInt16(0), (GString)idSegmentu.Trim(), idExterni.Trimmed, idInterni.Trimmed, newRecord ? new GInt16(10) : new GInt16(0), update ? new GInt16(10) : new GInt16(0), ixsExt, SessionInfo.IxsZmp);
        procParam.Execute();
        if (newTransaction)
        {
          Database.Commit();
        }
      }
      catch (GFatalSplException fatalExc)
      {
        Database.Rollback();
        throw new GException(23200010, ThisAssembly, fatalExc, idExterni.BaseValueTrimmed, idInterni.BaseValueTrimmed);
      }
      catch (GNonFatalSplException splExc)
      {
        Database.Rollback();
        throw new GException(23200011, 23200007, ThisAssembly, splExc, splExc.UserErrorText);
      }
      catch (Exception exc)
      {
        Database.Rollback();
        throw new GException(23200012, ThisAssembly, exc, idExterni.BaseValueTrimmed, idInterni.BaseValueTrimmed);
      }
      finally 
      {
        if (newTransaction)
        {
          CondDbDisconnect();
        }
      }
    }
    #endregion IGIntddav: Ext<->Int Id correlation
    //--------------------------------------------------------------------------------------
    #region Private
    /// <summary>String: z enum <see cref="SegmentEnum"/> na konstantu <c>'z'</c> s název elementu/záznamu v dávce, s jehož "vzestupným segmentem" se provazuje datové externí DM a interní DM.</summary>
    protected string SegmentString(SegmentEnum segment)
    {
      // Each returned value is a segment name followed by "/@", the form the stored procedures
      // expect for idSegmentu. Example: SegmentEnum.Ixb gives "IXB/@".
      switch (segment)
      {
        case (SegmentEnum.Esu):
          return m_csSegEsu;
        case (SegmentEnum.Ixb):
          return m_csSegIxb;
        case (SegmentEnum.Ginsfun):
          return m_csSegGinsfun;
        case (SegmentEnum.Ginspod):
          return m_csSegGinspod;
        case (SegmentEnum.Wflspid):
          return m_csSegWflspid;
        case (SegmentEnum.Upr):
          return m_csSegUpr;
        case (SegmentEnum.Sdh):
          return m_csSegSdh;
        case (SegmentEnum.Fun):
          return m_csSegFun;
        case (SegmentEnum.Orj):
          return m_csSegOrj;
        case (SegmentEnum.Ref):
          return m_csSegRef;
        case (SegmentEnum.Wfldprj):
          return m_csSegWfldprj;
        case (SegmentEnum.Eva):
          return m_csSegEva;
        case (SegmentEnum.Evz):
          return m_csSegEvz;
        case (SegmentEnum.Evn):
          return m_csSegEvn;
        case (SegmentEnum.Evf):
          return m_csSegEvf;
        case (SegmentEnum.Evv):
          return m_csSegEvv;
        case (SegmentEnum.Evd):
          return m_csSegEvd;
        case (SegmentEnum.Evl):
          return m_csSegEvl;
        case (SegmentEnum.Sip):
          return m_csSegSip;
        case (SegmentEnum.Adv):
          return m_csSegAdv;
        case (SegmentEnum.PkrPop):
          return m_csSegPkrPop;
        case (SegmentEnum.PkrPof):
          return m_csSegPkrPof;
        case (SegmentEnum.PkrRof):
          return m_csSegPkrRof;
        case (SegmentEnum.PkrPvp):
          return m_csSegPkrPvp;
        case (SegmentEnum.Star):
          return m_csSegStar;
        case (SegmentEnum.Pod):
          return m_csSegPod;
        // An enum value without a mapping here throws, so any new SegmentEnum member needs its own
        // case and constant.
        default:
          throw new GException(23200013, ThisAssembly, segment.ToString());
      }
    }
    #endregion Private
  }
}
