#version 330 core
/*
 Tints a texture.
*/
uniform sampler2D image;
uniform vec4 tint;
in vec2 uv; // from the vertex shader
out vec4 color;

void main()
{
    color = texture(image, uv) * tint;
}
