// The reduced speed area dialog names its UI strings Wording.X: they are the program's named UI
// strings, Strings.X (read from the LanguageManager table by key name).
global using Wording = Strings;
