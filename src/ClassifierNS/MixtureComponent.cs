/*
 * Declares a mixture component that holds only an internal component count.
 */
namespace ClassifierNS {
  public class MixtureComponent {
     internal int numComponents;

    public MixtureComponent() {
    }
  }
}
