/*
 * WPF shader effect that loads its pixel shader from the relative path Shaders/Effect.ps. It feeds
 * the shader two inputs: the Input brush as sampler register 0 and SomeInput as constant register
 * 0, which defaults to 0.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

public sealed class PixelShaderEffect : ShaderEffect
{
    public PixelShaderEffect()
    {
        PixelShader shader = new PixelShader();
        shader.UriSource = new Uri("Shaders/Effect.ps", UriKind.Relative);
        PixelShader = shader;
        // Property callbacks run only when a value changes, so these calls push the starting
        // values into the shader.
        UpdateShaderValue(InputProperty);
        UpdateShaderValue(SomeInputProperty);
    }

    public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(PixelShaderEffect), 0);

    public static readonly DependencyProperty SomeInputProperty = DependencyProperty.Register("SomeInput", typeof(double), typeof(PixelShaderEffect), new UIPropertyMetadata(0d, PixelShaderConstantCallback(0)));

    public Brush Input
    {
        get { return (Brush)GetValue(InputProperty); }
        set { SetValue(InputProperty, value); }
    }

    public double SomeInput
    {
        get { return (double)GetValue(SomeInputProperty); }
        set { SetValue(SomeInputProperty, value); }
    }
}
