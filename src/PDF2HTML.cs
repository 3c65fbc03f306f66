/*
 * Wraps a native PDF-to-HTML library through P/Invoke and turns each nonzero status it returns
 * into an IXRORIO.Exception holding that code. Callers can use two paths. The static Convert goes
 * straight from an input file to an output file. Document opens a file into a native handle, can
 * narrow the pages, converts, and then closes the handle. Initialize and UnInitialize only forward
 * to the library; the wrapper keeps no flag of its own for whether initialization happened.
 */
using System;
using System.Runtime.InteropServices;

public abstract class PDF2HTML
{
  /// <summary>
  /// The name is relative, so the loader finds the library through the normal DLL search order when
  /// the first imported function is called, not when the class loads.
  /// </summary>
  private const string dllPath = "PDF2HTML.dll";

  #region DLL Import Functions
  /// <summary>
  /// Every string parameter has an explicit MarshalAs, so CharSet.Unicode does not change how they
  /// are sent. ExactSpelling stops the runtime from looking for A or W suffixed entry names. The
  /// PIN goes out as a narrow ANSI string, while file paths are sent wide.
  /// </summary>
  [DllImport(dllPath, EntryPoint = "PDF2HTMLInitialize", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [return: MarshalAs(UnmanagedType.U4)]
  private static extern UInt32 Initialize_
  (
    [MarshalAs(UnmanagedType.LPStr)] string pin
  );

  /// <summary>
  /// This is the one-shot entry point. The formatting enum is sent as its raw byte, and the
  /// password, like the PIN, is marshalled as ANSI.
  /// </summary>
  [DllImport(dllPath, EntryPoint = "PDF2HTML", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [return: MarshalAs(UnmanagedType.U4)]
  private static extern UInt32 Convert_
  (
    [MarshalAs(UnmanagedType.LPWStr)] string inFilePath,
    [MarshalAs(UnmanagedType.LPWStr)] string outFilePath,
    [MarshalAs(UnmanagedType.U1)] byte  formatting,
    [MarshalAs(UnmanagedType.LPWStr)] string templateFilePath,
    [MarshalAs(UnmanagedType.LPStr)]  string password
  );

  /// <summary>
  /// The native side writes the new handle through the ref parameter. The Document constructor
  /// passes its own field here, so the handle lands straight in the object.
  /// </summary>
  [DllImport(dllPath, EntryPoint = "PDF2HTMLOpen", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [return: MarshalAs(UnmanagedType.U4)]
  private static extern UInt32 Open_
  (
    [MarshalAs(UnmanagedType.LPWStr)] string inFilePath,
    [MarshalAs(UnmanagedType.U4)] ref UInt32 docID,
    [MarshalAs(UnmanagedType.LPWStr)] string templateFilePath,
    [MarshalAs(UnmanagedType.LPStr)] string password
  );

  /// <summary>
  /// The page count comes back through the ref parameter, and the return value is only the status.
  /// </summary>
  [DllImport(dllPath, EntryPoint = "PDF2HTMLGetPagesNum", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [return: MarshalAs(UnmanagedType.U4)]
  private static extern UInt32 GetPagesNum_
  (
    [MarshalAs(UnmanagedType.U4)] UInt32 docID,
    [MarshalAs(UnmanagedType.U4)] ref UInt32 pagesNum
  );
 
  [DllImport(dllPath, EntryPoint = "PDF2HTMLSelectPage", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [return: MarshalAs(UnmanagedType.U4)]
  private static extern UInt32 SelectPage_
  (
    [MarshalAs(UnmanagedType.U4)] UInt32 docID,
    [MarshalAs(UnmanagedType.U4)] UInt32 pageNo
  );

  [DllImport(dllPath, EntryPoint = "PDF2HTMLSelectPageRange", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [return: MarshalAs(UnmanagedType.U4)]
  private static extern UInt32 SelectPageRange_
  (
    [MarshalAs(UnmanagedType.U4)] UInt32 docID,
    [MarshalAs(UnmanagedType.U4)] UInt32 firstPageNo,
    [MarshalAs(UnmanagedType.U4)] UInt32 lastPageNo
  );

  [DllImport(dllPath, EntryPoint = "PDF2HTMLRemoveSelection", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [return: MarshalAs(UnmanagedType.U4)]
  private static extern UInt32 RemoveSelection_
  (
    [MarshalAs(UnmanagedType.U4)] UInt32 docID
  );

  /// <summary>
  /// This overloads the one-shot Convert_. C# picks between them by the first argument: a UInt32
  /// handle selects this one, and a string path selects the other.
  /// </summary>
  [DllImport(dllPath, EntryPoint = "PDF2HTMLConvert", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [return: MarshalAs(UnmanagedType.U4)]
  private static extern UInt32 Convert_
  (
    [MarshalAs(UnmanagedType.U4)] UInt32 docID,
    [MarshalAs(UnmanagedType.LPWStr)] string outFilePath,
    [MarshalAs(UnmanagedType.U1)] byte formatting,
    [MarshalAs(UnmanagedType.LPWStr)] string templateFilePath
  );

  [DllImport(dllPath, EntryPoint = "PDF2HTMLClose", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  [return: MarshalAs(UnmanagedType.U4)]
  private static extern UInt32 Close_
  (
    [MarshalAs(UnmanagedType.U4)] UInt32 docID
  );

  /// <summary>
  /// This entry point returns no status, so UnInitialize cannot report a failure.
  /// </summary>
  [DllImport(dllPath, EntryPoint = "PDF2HTMLUnInitialize", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
  private static extern void UnInitialize_();
  #endregion

  /// <summary>
  /// Zero is not a member. A default(Formatting) would therefore send byte 0, and the library
  /// decides what that means.
  /// </summary>
  public enum Formatting : byte
  {
    Regular = 0x01,
    Gallery = 0x02
  };

  /// <summary>
  /// Owns one native document handle in docID, where 0 means nothing is open. The usual sequence is
  /// construct (which opens), optionally select pages, Convert, then Close.
  /// </summary>
  public class Document
  {
    private UInt32 docID;

    /// <summary>
    /// Default arguments send empty strings, not null. If Verify throws here, the finalizer still
    /// runs later on the partly built object. Close then skips the native call while docID is 0.
    /// </summary>
    public Document(string inFilePath, string templateFilePath = "", string password = "")
    {
      Verify(Open_(inFilePath, ref docID, templateFilePath, password));
    }
 
  /// <summary>
  /// The finalizer closes the native document if the caller never did; a failing close is ignored
  /// here, since an exception on the finalizer thread would end the process.
  /// </summary>
  ~Document()
    {
      try
      {
        Close();
      }
      catch (IXRORIO.Exception)
      {
      }
    }

    public UInt32 GetPagesNum()
    {
      // The count is returned only after Verify passes, so a failing status throws instead of
      // returning this preset 0.
      UInt32 pagesNum = 0;
      Verify(GetPagesNum_(docID, ref pagesNum));

      return pagesNum;
    }

    public void SelectPage(UInt32 pageNo)
    {
      // Nothing checks the page number here. Any value is passed on, and a rejection comes back as
      // a status that Verify throws.
      Verify(SelectPage_(docID, pageNo));
    }

    public void SelectPageRange(UInt32 firstPageNo, UInt32 lastPageNo)
    {
      // A reversed or out-of-range pair is passed on unchanged, and only the library's status
      // decides whether it fails.
      Verify(SelectPageRange_(docID, firstPageNo, lastPageNo));
    }

    public void RemoveSelection()
    {
      Verify(RemoveSelection_(docID));
    }

    public void Convert(string outFilePath, Formatting formatting, string templateFilePath = "")
    {
      // After Close, docID is 0, so a later Convert sends handle 0, and the native status decides
      // the outcome.
      Verify(Convert_(docID, outFilePath, (byte)formatting, templateFilePath));
    }

    public void Close()
    {
      // A zero handle makes a repeated Close a no-op. The finalizer also runs after an explicit
      // Close, since nothing suppresses it, and it lands here doing nothing.
      if (docID != 0)
      {
        UInt32 id = docID;
        // The field is cleared before the native call, so even if Close_ fails and Verify throws,
        // the same handle is never closed twice.
        docID = 0;
        Verify(Close_(id));
      }
    }
  };

  public static void Initialize(string password)
  {
    // The argument goes to the entry point's pin parameter as an ANSI string.
    Verify(Initialize_(password));
  }

  public static void Convert(string inFilePath, string outFilePath, Formatting formatting, string templateFilePath = "", string password = "")
  {
    // No handle is involved here. The library opens, converts and finishes the file within this
    // single call.
    Verify(Convert_(inFilePath, outFilePath, (byte)formatting, templateFilePath, password));
  }

  public static void UnInitialize()
  {
    UnInitialize_();
  }

  /// <summary>
  /// Zero is the only success value. For example, 4026 throws an exception whose GetErrorCode
  /// returns ErrorCode.PDLPDFWrongPassword.
  /// </summary>
  private static void Verify(UInt32 errorCode)
  {
    if (errorCode != 0)
      throw new IXRORIO.Exception(errorCode);
  }
}

namespace IXRORIO
{
  /// <summary>
  /// Inside this namespace the bare name Exception means this class, which is why the base is
  /// written as System.Exception. No message is passed to the base, so Message keeps its default
  /// text.
  /// </summary>
  public class Exception : System.Exception
  {
    protected ErrorCode errorCode;

    public Exception(UInt32 errorCode)
    {
      // The cast does not validate the code. An unknown value such as 42 keeps its number, and
      // ToString shows "42".
      this.errorCode = (ErrorCode)errorCode;
    }

    public Exception(ErrorCode errorCode)
    {
      this.errorCode = errorCode;
    }

    public ErrorCode GetErrorCode()
    {
      return errorCode;
    }

    /// <summary>
    /// Codes fall into blocks: 1 to 9, then runs starting at 1001, 2001, 3001 and 4001, and finally
    /// 5001. Zero is absent because Verify never builds an exception for it.
    /// </summary>
    public enum ErrorCode : UInt32
    {
      Unknown = 1,
      WrongParam = 2,
      WrongFormat = 3,
      NoLicense = 4,
      UnrecognizedFileType = 5,
      ItemtNotFound = 6,
      NotInitialized = 7,
      Inconsistency = 8,
      Busy = 9,
      CELWrongParam = 1001,
      CELSystem = 1002,
      CELNotEnoughResources = 1003,
      CELFileSystem = 1004,
      CELNotEnoughMemory = 1005,
      CELWrongFormat = 1006,
      CELItemNotFound = 1007,
      CELItemAlreadyExists = 1008,
      CELExternalResourceNotFound = 1009,
      CELInconsistency = 1010,
      CELUnknown = 1011,
      CELNotInitialized = 1012,
      CELOperationNotAvailable = 1013,
      CELAborted = 1014,
      CELJavaScriptEngineFailure = 1015,
      LMLWrongParam = 2001,
      LMLWrongFormat = 2002,
      LMLItemNotFound = 2003,
      LMLInconsistency = 2004,
      LMLUnknown = 2005,
      LMLOperationNotAvailable = 2006,
      LMLInvalidPIN = 2007,
      LMLMissingUpgradePINBro = 2008,
      LMLClockTampering = 2009,
      LMLDataTampering = 2010,
      LMLBadLicense = 2011,
      PCVUnknown = 3001,
      PCVNotImplemented = 3002,
      PCVNotEnoughMemory = 3003,
      PCVOutOfRange = 3004,
      PCVInconsistency = 3005,
      PCVItemNotFound = 3006,
      PCVWrongParam = 3007,
      PCVOperationNotAvailable = 3008,
      PCVNotInitialized = 3009,
      PCVNotEnoughResources = 3010,
      PCVWrongFormat = 3011,
      PCVExternalResourceNotFound = 3012,
      PCVAborted = 3013,
      PCVTeighaEngineFailure = 3014,
      PCVOutDocCannotFitData = 3015,
      PCVNothingToConvert = 3016,
      PCVFeatureNotAvailable = 3017,
      PCVMLCannotTrain = 3018,
      PCVMLUncertainMatch = 3019,
      PCVPDFStructure = 3020,
      PCVPDFSyntax = 3021,
      PCVFileCreate = 3022,
      PCVFileOpen = 3023,
      PCVFileSave = 3024,
      PCVFileIO = 3025,
      PCVOCREngineFailure = 3026,
      PCVOCRLicense = 3027,
      PCVOCREngineLoad = 3028,
      PCVOCREngineModules = 3029,
      PCVOCRImageLoad = 3030,
      PCVOCRImagePreProcessing = 3031,
      PCVOCRLanguageSupport = 3032,
      PCVOCRPageRecognition = 3033,
      PCVOCRPageSynthesis = 3034,
      PCVMSOfficeNotFound = 3035,
      PCVMSOfficeNotSupportedVersion = 3036,
      PCVJavaScriptEngineFailure = 3037,
      PCVCannotMapCharacter = 3038,
      PCVObsoleteFeature = 3039,
      PDLUnknown = 4001,
      PDLNotImplemented = 4002,
      PDLNotEnoughMemory = 4003,
      PDLOutOfRange = 4004,
      PDLInconsistency = 4005,
      PDLObjectNotFound = 4006,
      PDLObjectAlreadyExists = 4007,
      PDLWrongParam = 4008,
      PDLSmallBuffer = 4009,
      PDLObjNotSupportedOperation = 4010,
      PDLCannotMapCharacter = 4011,
      PDLNotInitialized = 4012,
      PDLNotEnoughResources = 4013,
      PDLObjectBusy = 4014,
      PDLWrongFormat = 4015,
      PDLMissingResource = 4016,
      PDLResourceDamaged = 4017,
      PDLPDFStructure = 4018,
      PDLPDFSyntax = 4019,
      PDLPDFObjectDamaged = 4020,
      PDLPDFResourceDamaged = 4021,
      PDLPDFStreamCorrupted = 4022,
      PDLPDFUnsupportedFeature = 4023,
      PDLPDFCRTTableFull = 4024,
      PDLPDFIncompatibleVersion = 4025,
      PDLPDFWrongPassword = 4026,
      PDLPDFNoSecHandler = 4027,
      PDLPDFIncompatibleSecHandler = 4028,
      PDLPSStructure = 4029,
      PDLPSSyntax = 4030,
      PDLPSStackUnderflow = 4031,
      PDLPSStackOverflow = 4032,
      PDLPSTypeCheck = 4033,
      PDLPSRangeCheck = 4034,
      PDLPSUndefinedResult = 4035,
      PDLImgUnrecognizedFormat = 4036,
      PDLFileOpen = 4037,
      PDLFileSave = 4038,
      PDLFileCreate = 4039,
      PDLFileIO = 4040,
      PDLFileReadOnly = 4041,
      PDLFileNotOpen = 4042,
      PDLMMGeneralFailure = 4043,
      PDLMMInconsistency = 4044,
      PDLFormNoData = 4045,
      /// <summary>
      /// This is the highest member. Values above it, or in the gaps between blocks such as 10 or
      /// 1016, still pass through the UInt32 constructor unchanged.
      /// </summary>
      Unmapped = 5001
    };
  }
}
