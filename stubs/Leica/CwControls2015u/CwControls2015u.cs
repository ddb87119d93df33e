// Stand-in for CloudWorx's CwControls2015u.dll, which 006's HostElementImporterLeica looks for (in the
// CloudWorx bundle folder, else one folder above LeicaBridge.dll) to check the installed version: it reads
// the product major and minor parts and the file's private part, so this is CloudWorx 2020.0, build 820.
// The build puts it one folder above the output folders that hold LeicaBridge.dll (CwControls2015u.targets).
[assembly: System.Reflection.AssemblyFileVersion("2020.0.0.820")]
