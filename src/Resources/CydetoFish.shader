// Placeholder for the CydetoFish shader, which the game loads by name; no renderer runs here.
