from PIL import Image, ImageChops


class FontGlyph:
    def __init__(self, data, size, offset, delta):
        self.image = Image.frombytes("1", size, data)
        self.offset = offset
        self.delta = delta


class FontPrinter:
    def __init__(self, font):
        self.font = font

    def print(self, image, position, text, fill):
        x, y = position
        for char in text:
            glyph = self.font.glyphs.get(ord(char))
            if glyph is None:
                continue
            ink = ImageChops.invert(glyph.image)
            image.paste(fill, (x + glyph.offset[0], y + glyph.offset[1]), ink)
            x += glyph.delta
