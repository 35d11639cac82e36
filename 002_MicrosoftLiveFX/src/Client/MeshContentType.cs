/*
 * Translates between file extensions and media type strings through one static table, in both
 * directions. The static constructor fills a private dictionary once, keyed by lowercase
 * extensions with a leading dot, before either public method can run. GetContentType lowercases
 * the extension it is given and does a direct dictionary lookup. GetFileType goes the other way by
 * scanning every entry for a matching media type. The dictionary is written only during type
 * initialization, so after that the two methods only read shared state, and neither needs to be
 * called before the other. Both methods return String.Empty when nothing matches.
 */
namespace Microsoft.LiveFX.Client
{
  using System;
  using System.Collections.Generic;
  
  /// <summary>
  /// Holds no instance state and cannot be instantiated, so the table below is the single copy that
  /// every caller in the assembly shares.
  /// </summary>
  internal static class MeshContentType
  {
    /// <summary>
    /// Maps an extension, including its leading dot and written in lowercase, to one media type.
    /// The dictionary is built with the default string comparer, which is ordinal and
    /// case-sensitive, so ".PDF" would not match the key ".pdf". That is why GetContentType
    /// lowercases its argument before the lookup. Each extension can carry only one media type, but
    /// one media type can appear under many extensions.
    /// </summary>
    static private Dictionary<string, string> mapping;
    /// <summary>
    /// The runtime runs this once, before the first use of any static member, even when several
    /// threads make the first call at the same time. Dictionary.Add throws ArgumentException on a
    /// repeated key. If that happens here, type initialization fails and every later call to either
    /// method throws TypeInitializationException, so each key added must be new to the table.
    /// </summary>
    static MeshContentType()
    {
      // Created with no capacity hint, so it grows as the several hundred entries below are added.
      // No comparer is passed, which gives the case-sensitive key matching that GetContentType
      // relies on.
      mapping = new Dictionary<string, string>();
           
            // Feed formats and Windows Media audio and video come first. The order of Add calls
            // does not change what GetContentType returns for any extension.
            mapping.Add(".atom",    "application/atom+xml");
            mapping.Add(".rss", "application/rss+xml");
            mapping.Add(".wma", "audio/x-ms-wma");
            mapping.Add(".wmv", "video/x-ms-wmv");
        // The macro-enabled and Open XML Office formats each get a distinct type per extension. As
        // a result, documents, templates, add-ins and slideshows for Word, PowerPoint and Excel
        // can be told apart by their media type alone, and GetFileType finds exactly one extension
        // for each of these types.
        mapping.Add(".docm" , "application/vnd.ms-word.document.macroEnabled.12");
        mapping.Add(".docx" , "application/vnd.openxmlformats-officedocument.wordprocessingml.document");
        mapping.Add(".dotm" , "application/vnd.ms-word.template.macroEnabled.12");
        mapping.Add(".dotx" , "application/vnd.openxmlformats-officedocument.wordprocessingml.template");
        mapping.Add(".potm" , "application/vnd.ms-powerpoint.template.macroEnabled.12");
        mapping.Add(".potx" , "application/vnd.openxmlformats-officedocument.presentationml.template");
        mapping.Add(".ppam" , "application/vnd.ms-powerpoint.addin.macroEnabled.12");
        mapping.Add(".ppsm" , "application/vnd.ms-powerpoint.slideshow.macroEnabled.12");
        mapping.Add(".ppsx" , "application/vnd.openxmlformats-officedocument.presentationml.slideshow");
        mapping.Add(".pptm" , "application/vnd.ms-powerpoint.presentation.macroEnabled.12");
        mapping.Add(".pptx" , "application/vnd.openxmlformats-officedocument.presentationml.presentation");
        mapping.Add(".xlam" , "application/vnd.ms-excel.addin.macroEnabled.12");
        mapping.Add(".xlsb" , "application/vnd.ms-excel.sheet.binary.macroEnabled.12");
        mapping.Add(".xlsm" , "application/vnd.ms-excel.sheet.macroEnabled.12");
        mapping.Add(".xlsx" , "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        mapping.Add(".xltm" , "application/vnd.ms-excel.template.macroEnabled.12");
        mapping.Add(".xltx" , "application/vnd.openxmlformats-officedocument.spreadsheetml.template");
        // The rest of the table is listed roughly in alphabetical order by extension. Alphabetical
        // order is only a convention for readers here; lookup by key does not depend on where an
        // entry sits.
        mapping.Add(".3dm" , "x-world/x-3dmf");
        mapping.Add(".3dmf" , "x-world/x-3dmf");
        // application/octet-stream is shared by many unrelated extensions (.a, .arc, .com, .dump,
        // .exe, .psd, .zoo and others). Looking up one of them gives that generic type, and
        // GetFileType("application/octet-stream") returns just one of these keys.
        mapping.Add(".a" , "application/octet-stream");
        mapping.Add(".aab" , "application/x-authorware-bin");
        mapping.Add(".aam" , "application/x-authorware-map");
        mapping.Add(".aas" , "application/x-authorware-seg");
        mapping.Add(".abc" , "text/vnd.abc");
        mapping.Add(".acgi" , "text/html");
        mapping.Add(".afl" , "video/animaflex");
        mapping.Add(".ai" , "application/postscript");
        mapping.Add(".aif" , "audio/aiff");
        mapping.Add(".aifc" , "audio/aiff");
        mapping.Add(".aiff" , "audio/aiff");
        mapping.Add(".aim" , "application/x-aim");
        mapping.Add(".aip" , "text/x-audiosoft-intra");
        mapping.Add(".ani" , "application/x-navi-animation");
        mapping.Add(".aos" , "application/x-nokia-9000-communicator-add-on-software");
        mapping.Add(".aps" , "application/mime");
        mapping.Add(".arc" , "application/octet-stream");
        mapping.Add(".arj" , "application/arj");
        mapping.Add(".art" , "image/x-jg");
        mapping.Add(".asf" , "video/x-ms-asf");
        mapping.Add(".asm" , "text/x-asm");
        mapping.Add(".asp" , "text/asp");
        mapping.Add(".asx" , "application/x-mplayer2");
        mapping.Add(".au" , "audio/basic");
        mapping.Add(".avi" , "video/avi");
        mapping.Add(".avs" , "video/avs-video");
        mapping.Add(".bcpio" , "application/x-bcpio");
        mapping.Add(".bin" , "application/mac-binary");
        mapping.Add(".bmp" , "image/bmp");
        // Shares image/bmp with .bmp. GetContentType(".bm") returns "image/bmp", but
        // GetFileType("image/bmp") may return either ".bm" or ".bmp". So converting an extension
        // to a type and back does not always give the same extension.
        mapping.Add(".bm",  "image/bmp");
        mapping.Add(".boo" , "application/book");
        mapping.Add(".book" , "application/book");
        mapping.Add(".boz" , "application/x-bzip2");
        mapping.Add(".bsh" , "application/x-bsh");
        mapping.Add(".bz" , "application/x-bzip");
        mapping.Add(".bz2" , "application/x-bzip2");
        // C and C++ sources are split across two types. ".c", ".c++" and ".cxx" give "text/plain",
        // while ".cc" and ".cpp" give "text/x-c". A caller that compares types to group files by
        // language will see these as different kinds of file.
        mapping.Add(".c" , "text/plain");
        mapping.Add(".c++" , "text/plain");
        mapping.Add(".cab" , "application/vnd.ms-cab-compressed");
        mapping.Add(".cat" , "application/vnd.ms-pki.seccat");
        mapping.Add(".cc" , "text/x-c");
        mapping.Add(".ccad" , "application/clariscad");
        mapping.Add(".cco" , "application/x-cocoa");
        mapping.Add(".cdf" , "application/cdf");
        mapping.Add(".cer" , "application/pkix-cert");
        mapping.Add(".cha" , "application/x-chat");
        mapping.Add(".chat" , "application/x-chat");
        mapping.Add(".class" , "application/java");
        mapping.Add(".com" , "application/octet-stream");
        mapping.Add(".conf" , "text/plain");
        mapping.Add(".cpio" , "application/x-cpio");
        mapping.Add(".cpp" , "text/x-c");
        mapping.Add(".cpt" , "application/mac-compactpro");
        mapping.Add(".crl" , "application/pkcs-crl");
        mapping.Add(".crt" , "application/pkix-cert");
        mapping.Add(".csh" , "application/x-csh");
        mapping.Add(".css" , "text/css");
        mapping.Add(".cxx" , "text/plain");
        mapping.Add(".dcr" , "application/x-director");
        mapping.Add(".deepv" , "application/x-deepv");
        mapping.Add(".def" , "text/plain");
        mapping.Add(".der" , "application/x-x509-ca-cert");
        mapping.Add(".dif" , "video/x-dv");
        mapping.Add(".dir" , "application/x-director");
        mapping.Add(".dl" , "video/dl");
        // The older binary Word formats share application/msword with several other keys further
        // down (.w6w, .wiz, .word). This keeps them separate from the Open XML type that .docx
        // gets above.
        mapping.Add(".doc" , "application/msword");
        mapping.Add(".dot" , "application/msword");
        mapping.Add(".dp" , "application/commonground");
        mapping.Add(".drw" , "application/drafting");
        mapping.Add(".dump" , "application/octet-stream");
        mapping.Add(".dv" , "video/x-dv");
        mapping.Add(".dvi" , "application/x-dvi");
        mapping.Add(".dwf" , "drawing/x-dwf (old)");
        mapping.Add(".dwg" , "application/acad");
        mapping.Add(".dxf" , "application/dxf");
        mapping.Add(".dxr" , "application/x-director");
        mapping.Add(".el" , "text/x-script.elisp");
        mapping.Add(".elc" , "application/x-bytecode.elisp (compiled elisp)");
        mapping.Add(".env" , "application/x-envoy");
        mapping.Add(".eps" , "application/postscript");
        mapping.Add(".es" , "application/x-esrehber");
        mapping.Add(".etx" , "text/x-setext");
        mapping.Add(".evy" , "application/envoy");
        mapping.Add(".exe" , "application/octet-stream");
        mapping.Add(".f" , "text/plain");
        mapping.Add(".f90" , "text/plain");
        mapping.Add(".fdf" , "application/vnd.fdf");
        mapping.Add(".fif" , "application/fractals");
        mapping.Add(".fli" , "video/x-fli");
        mapping.Add(".flo" , "image/florian");
        mapping.Add(".flv" , "video/x-flv");
        mapping.Add(".flx" , "text/vnd.fmi.flexstor");
        mapping.Add(".fmf" , "video/x-atomic3d-feature");
        mapping.Add(".for" , "text/plain");
        mapping.Add(".fpx" , "image/vnd.fpx");
        mapping.Add(".frl" , "application/freeloader");
        mapping.Add(".funk" , "audio/make");
        mapping.Add(".g" , "text/plain");
        mapping.Add(".g3" , "image/g3fax");
        mapping.Add(".gif" , "image/gif");
        mapping.Add(".gl" , "video/gl");
        mapping.Add(".gsd" , "audio/x-gsm");
        mapping.Add(".gsm" , "audio/x-gsm");
        mapping.Add(".gsp" , "application/x-gsp");
        mapping.Add(".gss" , "application/x-gss");
        mapping.Add(".gtar" , "application/x-gtar");
        // Two gzip extensions map to different types: ".gz" gives "application/x-compressed" and
        // ".gzip" gives "application/x-gzip". GetFileType therefore returns ".gzip" only for the
        // second type and never for the first.
        mapping.Add(".gz" , "application/x-compressed");
        mapping.Add(".gzip" , "application/x-gzip");
        mapping.Add(".h" , "text/plain");
        mapping.Add(".hdf" , "application/x-hdf");
        mapping.Add(".help" , "application/x-helpfile");
        mapping.Add(".hgl" , "application/vnd.hp-hpgl");
        mapping.Add(".hh" , "text/plain");
        mapping.Add(".hlb" , "text/x-script");
        mapping.Add(".hlp" , "application/hlp");
        mapping.Add(".hpg" , "application/vnd.hp-hpgl");
        mapping.Add(".hpgl" , "application/vnd.hp-hpgl");
        mapping.Add(".hqx" , "application/binhex");
        mapping.Add(".hta" , "application/hta");
        mapping.Add(".htc" , "text/x-component");
        mapping.Add(".htm" , "text/html");
        mapping.Add(".html" , "text/html");
        mapping.Add(".htmls" , "text/html");
        mapping.Add(".htt" , "text/webviewhtml");
        mapping.Add(".htx" , "text/html");
        mapping.Add(".ice" , "x-conference/x-cooltalk");
        mapping.Add(".ico" , "image/x-icon");
        mapping.Add(".idc" , "text/plain");
        mapping.Add(".ief" , "image/ief");
        mapping.Add(".iefs" , "image/ief");
        mapping.Add(".iges" , "application/iges");
        mapping.Add(".igs" , "application/iges");
        mapping.Add(".ima" , "application/x-ima");
        mapping.Add(".imap" , "application/x-httpd-imap");
        mapping.Add(".inf" , "application/inf");
        mapping.Add(".ins" , "application/x-internett-signup");
        mapping.Add(".ip" , "application/x-ip2");
        mapping.Add(".isu" , "video/x-isvideo");
        mapping.Add(".it" , "audio/it");
        mapping.Add(".iv" , "application/x-inventor");
        mapping.Add(".ivr" , "i-world/i-vrml");
        mapping.Add(".ivy" , "application/x-livescreen");
        mapping.Add(".jam" , "audio/x-jam");
        mapping.Add(".jav" , "text/plain");
        mapping.Add(".java" , "text/plain");
        mapping.Add(".jcm" , "application/x-java-commerce");
        // Five keys share image/jpeg: .jpg, .jpeg, .jpe, .jfif and .jfif-tbnl.
        // GetFileType("image/jpeg") returns one of them, and the documented Dictionary contract
        // does not fix which key an enumeration reaches first.
        mapping.Add(".jpg" , "image/jpeg");
        mapping.Add(".jpeg" , "image/jpeg");
        mapping.Add(".jpe" , "image/jpeg");
        mapping.Add(".jfif" , "image/jpeg");
        mapping.Add(".jfif-tbnl" , "image/jpeg");
        mapping.Add(".jps" , "image/x-jps");
        mapping.Add(".js" , "application/x-javascript");
        mapping.Add(".jut" , "image/jutvision");
        mapping.Add(".kar" , "audio/midi");
        mapping.Add(".ksh" , "application/x-ksh");
        mapping.Add(".la" , "audio/nspaudio");
        mapping.Add(".lam" , "audio/x-liveaudio");
        mapping.Add(".latex" , "application/x-latex");
        mapping.Add(".lha" , "application/lha");
        mapping.Add(".lhx" , "application/octet-stream");
        mapping.Add(".list" , "text/plain");
        mapping.Add(".lma" , "audio/nspaudio");
        mapping.Add(".log" , "text/plain");
        mapping.Add(".lsp" , "application/x-lisp");
        mapping.Add(".lst" , "text/plain");
        mapping.Add(".lsx" , "text/x-la-asf");
        mapping.Add(".ltx" , "application/x-latex");
        mapping.Add(".lzh" , "application/octet-stream");
        mapping.Add(".m" , "text/plain");
        mapping.Add(".m1v" , "video/mpeg");
        mapping.Add(".m2a" , "audio/mpeg");
        mapping.Add(".m2v" , "video/mpeg");
        mapping.Add(".m3u" , "audio/x-mpequrl");
        mapping.Add(".man" , "application/x-troff-man");
        mapping.Add(".map" , "application/x-navimap");
        mapping.Add(".mar" , "text/plain");
        mapping.Add(".mbd" , "application/mbedlet");
        mapping.Add(".mc$" , "application/x-magic-cap-package-1.0");
        mapping.Add(".mcd" , "application/mcad");
        mapping.Add(".mcf" , "image/vasa");
        mapping.Add(".mcp" , "application/netmc");
        mapping.Add(".me" , "application/x-troff-me");
        mapping.Add(".mht" , "message/rfc822");
        mapping.Add(".mhtml" , "message/rfc822");
        mapping.Add(".mid" , "audio/midi");
        mapping.Add(".midi" , "audio/midi");
        mapping.Add(".mif" , "application/x-frame");
        mapping.Add(".mime" , "message/rfc822");
        mapping.Add(".mjf" , "audio/x-vnd.audioexplosion.mjuicemediafile");
        mapping.Add(".mjpg" , "video/x-motion-jpeg");
        mapping.Add(".mm" , "application/base64");
        mapping.Add(".mme" , "application/base64");
        mapping.Add(".mod" , "audio/mod");
        mapping.Add(".moov" , "video/quicktime");
        mapping.Add(".mov" , "video/quicktime");
        mapping.Add(".movie" , "video/x-sgi-movie");
        mapping.Add(".mp2" , "audio/mpeg");
        mapping.Add(".mp3" , "audio/mpeg3");
        mapping.Add(".mpa" , "audio/mpeg");
        mapping.Add(".mpc" , "application/x-project");
        mapping.Add(".mpe" , "video/mpeg");
        mapping.Add(".mpeg" , "video/mpeg");
        mapping.Add(".mpg" , "video/mpeg");
        mapping.Add(".mpga" , "audio/mpeg");
        mapping.Add(".mpp" , "application/vnd.ms-project");
        mapping.Add(".mpt" , "application/x-project");
        mapping.Add(".mpv" , "application/x-project");
        mapping.Add(".mpx" , "application/x-project");
        mapping.Add(".mrc" , "application/marc");
        mapping.Add(".ms" , "application/x-troff-ms");
        mapping.Add(".mv" , "video/x-sgi-movie");
        mapping.Add(".my" , "audio/make");
        mapping.Add(".mzz" , "application/x-vnd.audioexplosion.mzz");
        mapping.Add(".nap" , "image/naplps");
        mapping.Add(".naplps" , "image/naplps");
        mapping.Add(".nc" , "application/x-netcdf");
        mapping.Add(".ncm" , "application/vnd.nokia.configuration-message");
        mapping.Add(".nif" , "image/x-niff");
        mapping.Add(".niff" , "image/x-niff");
        mapping.Add(".nix" , "application/x-mix-transfer");
        mapping.Add(".nsc" , "application/x-conference");
        mapping.Add(".nvd" , "application/x-navidoc");
        mapping.Add(".o" , "application/octet-stream");
        mapping.Add(".oda" , "application/oda");
        mapping.Add(".omc" , "application/x-omc");
        mapping.Add(".omcd" , "application/x-omcdatamaker");
        mapping.Add(".omcr" , "application/x-omcregerator");
        mapping.Add(".p" , "text/x-pascal");
        mapping.Add(".p10" , "application/pkcs10");
        mapping.Add(".p12" , "application/pkcs-12");
        mapping.Add(".p7a" , "application/x-pkcs7-signature");
        mapping.Add(".p7c" , "application/pkcs7-mime");
        mapping.Add(".p7m" , "application/pkcs7-mime");
        mapping.Add(".p7r" , "application/x-pkcs7-certreqresp");
        mapping.Add(".p7s" , "application/pkcs7-signature");
        mapping.Add(".part" , "application/pro_eng");
        mapping.Add(".pas" , "text/pascal");
        mapping.Add(".pbm" , "image/x-portable-bitmap");
        mapping.Add(".pcl" , "application/vnd.hp-pcl");
        mapping.Add(".pct" , "image/x-pict");
        mapping.Add(".pcx" , "image/x-pcx");
        mapping.Add(".pdb" , "chemical/x-pdb");
        mapping.Add(".pdf" , "application/pdf");
        mapping.Add(".pfunk" , "audio/make");
        mapping.Add(".pgm" , "image/x-portable-graymap");
        mapping.Add(".pic" , "image/pict");
        mapping.Add(".pict" , "image/pict");
        mapping.Add(".pkg" , "application/x-newton-compatible-pkg");
        mapping.Add(".pko" , "application/vnd.ms-pki.pko");
        mapping.Add(".pl" , "text/plain");
        mapping.Add(".plx" , "application/x-pixclscript");
        mapping.Add(".pm" , "image/x-xpixmap");
        mapping.Add(".pm4" , "application/x-pagemaker");
        mapping.Add(".pm5" , "application/x-pagemaker");
        // The same image/png type is also stored under ".x-png" further down, so a reverse lookup
        // of "image/png" has two candidate keys.
        mapping.Add(".png" , "image/png");
        mapping.Add(".pnm" , "application/x-portable-anymap");
        mapping.Add(".pot" , "application/mspowerpoint");
        mapping.Add(".pov" , "model/x-pov");
        mapping.Add(".ppa" , "application/vnd.ms-powerpoint");
        mapping.Add(".ppm" , "image/x-portable-pixmap");
        mapping.Add(".pps" , "application/mspowerpoint");
        mapping.Add(".ppt" , "application/mspowerpoint");
        mapping.Add(".ppz" , "application/mspowerpoint");
        mapping.Add(".pre" , "application/x-freelance");
        mapping.Add(".prt" , "application/pro_eng");
        mapping.Add(".ps" , "application/postscript");
        mapping.Add(".psd" , "application/octet-stream");
        mapping.Add(".pvu" , "paleovu/x-pv");
        mapping.Add(".pwz" , "application/vnd.ms-powerpoint");
        mapping.Add(".py" , "text/x-script.phyton");
        mapping.Add(".pyc" , "applicaiton/x-bytecode.python");
        mapping.Add(".qcp" , "audio/vnd.qcelp");
        mapping.Add(".qd3" , "x-world/x-3dmf");
        mapping.Add(".qd3d" , "x-world/x-3dmf");
        mapping.Add(".qif" , "image/x-quicktime");
        mapping.Add(".qt" , "video/quicktime");
        mapping.Add(".qtc" , "video/x-qtc");
        mapping.Add(".qti" , "image/x-quicktime");
        mapping.Add(".qtif" , "image/x-quicktime");
        mapping.Add(".ra" , "audio/x-pn-realaudio");
        mapping.Add(".ram" , "audio/x-pn-realaudio");
        mapping.Add(".ras" , "application/x-cmu-raster");
        mapping.Add(".rast" , "image/cmu-raster");
        mapping.Add(".rexx" , "text/x-script.rexx");
        mapping.Add(".rf" , "image/vnd.rn-realflash");
        mapping.Add(".rgb" , "image/x-rgb");
        mapping.Add(".rm" , "application/vnd.rn-realmedia");
        mapping.Add(".rmi" , "audio/mid");
        mapping.Add(".rmm" , "audio/x-pn-realaudio");
        mapping.Add(".rmp" , "audio/x-pn-realaudio");
        mapping.Add(".rng" , "application/ringing-tones");
        mapping.Add(".rnx" , "application/vnd.rn-realplayer");
        mapping.Add(".roff" , "application/x-troff");
        mapping.Add(".rp" , "image/vnd.rn-realpix");
        mapping.Add(".rpm" , "audio/x-pn-realaudio-plugin");
        mapping.Add(".rt" , "text/richtext");
        mapping.Add(".rtf" , "application/rtf");
        mapping.Add(".rtx" , "application/rtf");
        mapping.Add(".rv" , "video/vnd.rn-realvideo");
        mapping.Add(".s" , "text/x-asm");
        mapping.Add(".s3m" , "audio/s3m");
        mapping.Add(".saveme" , "application/octet-stream");
        mapping.Add(".sbk" , "application/x-tbook");
        mapping.Add(".scm" , "application/x-lotusscreencam");
        mapping.Add(".sdml" , "text/plain");
        mapping.Add(".sdp" , "application/sdp");
        mapping.Add(".sdr" , "application/sounder");
        mapping.Add(".sea" , "application/sea");
        mapping.Add(".set" , "application/set");
        mapping.Add(".sgm" , "text/sgml");
        mapping.Add(".sgml" , "text/sgml");
        mapping.Add(".sh" , "application/x-bsh");
        mapping.Add(".shar" , "application/x-bsh");
        mapping.Add(".shtml" , "text/html");
        mapping.Add(".sid" , "audio/x-psid");
        mapping.Add(".sit" , "application/x-sit");
        mapping.Add(".skd" , "application/x-koan");
        mapping.Add(".skm" , "application/x-koan");
        mapping.Add(".skp" , "application/x-koan");
        mapping.Add(".skt" , "application/x-koan");
        mapping.Add(".sl" , "application/x-seelogo");
        mapping.Add(".smi" , "application/smil");
        mapping.Add(".smil" , "application/smil");
        mapping.Add(".snd" , "audio/basic");
        mapping.Add(".sol" , "application/solids");
        mapping.Add(".spc" , "application/x-pkcs7-certificates");
        mapping.Add(".spl" , "application/futuresplash");
        mapping.Add(".spr" , "application/x-sprite");
        mapping.Add(".sprite" , "application/x-sprite");
        mapping.Add(".src" , "application/x-wais-source");
        mapping.Add(".ssi" , "text/x-server-parsed-html");
        mapping.Add(".ssm" , "application/streamingmedia");
        mapping.Add(".sst" , "application/vnd.ms-pki.certstore");
        mapping.Add(".step" , "application/step");
        mapping.Add(".stl" , "application/sla");
        mapping.Add(".stp" , "application/step");
        mapping.Add(".sv4cpio" , "application/x-sv4cpio");
        mapping.Add(".sv4crc" , "application/x-sv4crc");
        mapping.Add(".svf" , "image/vnd.dwg");
        mapping.Add(".svr" , "application/x-world");
        mapping.Add(".swf" , "application/x-shockwave-flash");
        mapping.Add(".t" , "application/x-troff");
        mapping.Add(".talk" , "text/x-speech");
        mapping.Add(".tar" , "application/x-tar");
        mapping.Add(".tbk" , "application/toolbook");
        mapping.Add(".tcl" , "application/x-tcl");
        mapping.Add(".tcsh" , "text/x-script.tcsh");
        mapping.Add(".tex" , "application/x-tex");
        mapping.Add(".texi" , "application/x-texinfo");
        mapping.Add(".texinfo" , "application/x-texinfo");
        mapping.Add(".text" , "application/plain");
        mapping.Add(".tgz" , "application/gnutar");
        mapping.Add(".tif" , "image/tiff");
        mapping.Add(".tiff" , "image/tiff");
        mapping.Add(".tr" , "application/x-troff");
        mapping.Add(".tsi" , "audio/tsp-audio");
        mapping.Add(".tsp" , "application/dsptype");
        mapping.Add(".tsv" , "text/tab-separated-values");
        mapping.Add(".turbot" , "image/florian");
        // Plain text is the most widely shared type in the table. Besides .txt it covers .c,
        // .conf, .def, .f, .h, .java, .log, .pl and more, so GetFileType("text/plain") returns one
        // of these keys rather than always .txt.
        mapping.Add(".txt" , "text/plain");
        mapping.Add(".uil" , "text/x-uil");
        mapping.Add(".uni" , "text/uri-list");
        mapping.Add(".unis" , "text/uri-list");
        mapping.Add(".unv" , "application/i-deas");
        mapping.Add(".uri" , "text/uri-list");
        mapping.Add(".uris" , "text/uri-list");
        mapping.Add(".ustar" , "application/x-ustar");
        mapping.Add(".uu" , "application/octet-stream");
        mapping.Add(".uue" , "text/x-uuencode");
        mapping.Add(".vcd" , "application/x-cdlink");
        mapping.Add(".vcs" , "text/x-vcalendar");
        mapping.Add(".vda" , "application/vda");
        mapping.Add(".vdo" , "video/vdo");
        mapping.Add(".vew" , "application/groupwise");
        mapping.Add(".viv" , "video/vivo");
        mapping.Add(".vivo" , "video/vivo");
        mapping.Add(".vmd" , "application/vocaltec-media-desc");
        mapping.Add(".vmf" , "application/vocaltec-media-file");
        mapping.Add(".voc" , "audio/voc");
        mapping.Add(".vos" , "video/vosaic");
        mapping.Add(".vox" , "audio/voxware");
        mapping.Add(".vqe" , "audio/x-twinvq-plugin");
        mapping.Add(".vqf" , "audio/x-twinvq");
        mapping.Add(".vql" , "audio/x-twinvq-plugin");
        mapping.Add(".vrml" , "application/x-vrml");
        mapping.Add(".vrt" , "x-world/x-vrt");
        mapping.Add(".vsd" , "application/x-visio");
        mapping.Add(".vst" , "application/x-visio");
        mapping.Add(".vsw" , "application/x-visio");
        mapping.Add(".w60" , "application/wordperfect6.0");
        mapping.Add(".w61" , "application/wordperfect6.1");
        mapping.Add(".w6w" , "application/msword");
        mapping.Add(".wav" , "audio/wav");
        mapping.Add(".wb1" , "application/x-qpro");
        mapping.Add(".wbmp" , "image/vnd.wap.wbmp");
        mapping.Add(".web" , "application/vnd.xara");
        mapping.Add(".wiz" , "application/msword");
        mapping.Add(".wk1" , "application/x-123");
        mapping.Add(".wmf" , "windows/metafile");
        mapping.Add(".wml" , "text/vnd.wap.wml");
        mapping.Add(".wmlc" , "application/vnd.wap.wmlc");
        mapping.Add(".wmls" , "text/vnd.wap.wmlscript");
        mapping.Add(".wmlsc" , "application/vnd.wap.wmlscriptc");
        mapping.Add(".word" , "application/msword");
        mapping.Add(".wp" , "application/wordperfect");
        mapping.Add(".wp5" , "application/wordperfect");
        mapping.Add(".wp6" , "application/wordperfect");
        mapping.Add(".wpd" , "application/wordperfect");
        mapping.Add(".wq1" , "application/x-lotus");
        mapping.Add(".wri" , "application/mswrite");
        mapping.Add(".wrl" , "application/x-world");
        mapping.Add(".wrz" , "model/vrml");
        mapping.Add(".wsc" , "text/scriplet");
        mapping.Add(".wsrc" , "application/x-wais-source");
        mapping.Add(".wtk" , "application/x-wintalk");
        mapping.Add(".xaml" , "application/xaml+xml");
        mapping.Add(".xap" , "application/x-silverlight-app");
        mapping.Add(".xbap" , "application/x-ms-xbap");
        mapping.Add(".xbm" , "image/x-xbitmap");
        mapping.Add(".xdr" , "video/x-amt-demorun");
        mapping.Add(".xgz" , "xgl/drawing");
        mapping.Add(".xif" , "image/vnd.xiff");
        // Twelve keys from .xl to .xlw share application/excel. Legacy Excel files therefore all
        // report the same type, whatever variant their extension names.
        mapping.Add(".xl" , "application/excel");
        mapping.Add(".xla" , "application/excel");
        mapping.Add(".xlb" , "application/excel");
        mapping.Add(".xlc" , "application/excel");
        mapping.Add(".xld" , "application/excel");
        mapping.Add(".xlk" , "application/excel");
        mapping.Add(".xll" , "application/excel");
        mapping.Add(".xlm" , "application/excel");
        mapping.Add(".xls" , "application/excel");
        mapping.Add(".xlt" , "application/excel");
        mapping.Add(".xlv" , "application/excel");
        mapping.Add(".xlw" , "application/excel");
        mapping.Add(".xm" , "audio/xm");
        // XML is registered as application/xml. GetFileType("text/xml") therefore returns
        // String.Empty, because no entry holds that value.
        mapping.Add(".xml" , "application/xml");
        mapping.Add(".xmz" , "xgl/movie");
        mapping.Add(".xpix" , "application/x-vnd.ls-xpix");
        mapping.Add(".xpm" , "image/x-xpixmap");
        mapping.Add(".x-png" , "image/png");
        mapping.Add(".xsr" , "video/x-amt-showrun");
        mapping.Add(".xwd" , "image/x-xwd");
        mapping.Add(".xyz" , "chemical/x-pdb");
        mapping.Add(".z" , "application/x-compress");
        // Only ".zip" carries application/zip, so this type and its extension convert back and
        // forth without ambiguity.
        mapping.Add(".zip" , "application/zip");
        mapping.Add(".zoo" , "application/octet-stream");
        mapping.Add(".zsh" , "text/x-script.zsh");
    }

    /// <summary>
    /// Expects the extension with its leading dot, in the same form that Path.GetExtension returns.
    /// For example, ".DOCX" is lowercased to ".docx" and yields the Open XML word processing type.
    /// "docx" without the dot matches no key and yields String.Empty. A null argument throws
    /// NullReferenceException from the ToLowerInvariant call. An unknown or empty extension gives
    /// String.Empty rather than null or a generic binary type, so callers need to test for an empty
    /// result.
    /// </summary>
    public static string GetContentType(string extension)
    {
      string contentType;
      // Lowercasing makes the lookup case-insensitive for the lowercase ASCII keys in the table,
      // for example ".PDF" becomes ".pdf" and returns "application/pdf". No whitespace is trimmed,
      // so ".pdf " with a trailing space misses and falls through to the empty result.
      if (mapping.TryGetValue(extension.ToLowerInvariant(), out contentType))
      {
        return contentType;
      }

      // String.Empty marks "no mapping" here. A caller that passes the result on without checking
      // it would send an empty content type.
      return String.Empty;
    }
    
    /// <summary>
    /// Reverse lookup from a media type to one extension that carries it. The returned key has a
    /// leading dot and is lowercase. Calling GetContentType on that key gives back a type equal to
    /// the argument, ignoring case. The reverse does not hold when several extensions share a type.
    /// </summary>
    public static string GetFileType(string contentType)
    {
      // Starts out empty, so a null argument, an empty argument or an argument that matches
      // nothing all return String.Empty.
      string fileFormat = String.Empty;
      // Skips the scan entirely for null or empty input, which also stops Equals from being
      // reached with a null argument.
      if (!String.IsNullOrEmpty(contentType))
      {
        // There is no reverse index, so each call walks the whole dictionary until it finds a
        // match. A type that is not in the table, such as "application/json", costs a full pass
        // over every entry.
        foreach (KeyValuePair<string, string> kvp in mapping)
        {
          // OrdinalIgnoreCase lets "IMAGE/PNG" match "image/png". The argument is compared whole,
          // with no trimming or parameter stripping. As a result "text/html; charset=utf-8"
          // matches nothing and returns String.Empty, while "text/html" finds one of .acgi, .htm,
          // .html, .htmls, .htx or .shtml.
          if (kvp.Value.Equals(contentType, StringComparison.OrdinalIgnoreCase))
          {
            // Only the first matching key found by the enumeration is kept. Any later keys with
            // the same type are never examined, because of the break that follows.
            fileFormat = kvp.Key;
            break;
          }
        }
      }
      // Either a dotted lowercase extension from the table or String.Empty. The empty result is
      // returned for null, empty or unknown media types alike, so callers cannot tell those cases
      // apart from the result alone.
      return fileFormat;
    }
  }
}
