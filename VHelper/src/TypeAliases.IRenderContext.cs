// Global alias (its target is not in the build yet; this file builds once it is).
// Render pass context: new IRenderContext(network, visual, pixelsPerDip, builder, file), .VHelperFile = NetworkRenderContext (gzh/ust/usu are its getters).
global using IRenderContext = NetworkRenderContext;
