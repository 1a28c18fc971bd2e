// An alias in its own file, so it builds once its target does.
global using abo = LinkStyle; // DisplaySettings keeps one per legend item (GetLegendEntry); its callers read GetPen()/ObjectColor/LabelColor from that entry, as LinkStyle has them
