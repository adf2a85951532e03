using ControlMapMorpher;
using Xunit;

namespace Tests
{
    public class MapMorpherTests
    {
        private class Layer
        {
            public string Name { get; set; }
            public double Mean { get; set; }
        }

        [Fact]
        public void PropertyCompare_Equal_ComparesEveryProperty()
        {
            Assert.True(PropertyCompare.Equal(new Layer { Name = "Yield", Mean = 4.2 }, new Layer { Name = "Yield", Mean = 4.2 }));
            Assert.False(PropertyCompare.Equal(new Layer { Name = "Yield", Mean = 4.2 }, new Layer { Name = "Yield", Mean = 4.3 }));
            Assert.False(PropertyCompare.Equal(new Layer { Name = "Yield", Mean = 4.2 }, new Layer { Name = "EC", Mean = 4.2 }));
        }
    }
}
