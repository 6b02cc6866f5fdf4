// Namespaces that other files of this part declare while those files still wait in the
// <Compile Remove> list; the Mouvement files name them in `using` lines. Declaring them here
// (empty) lets those lines stand; the declarations are harmless once the files compile.
namespace torbeZo { }
namespace norteRo.Utilitaire { }
