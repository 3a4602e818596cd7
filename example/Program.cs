// Starts the stand-in nopCommerce host (stubs/Nop, not nopCommerce) with the plug-in; see README.
Nop.Web.NopHost.Create(args, typeof(Nop.Plugin.Zalveren.Utilities.Utilities).Assembly).Run();
