// Placeholder for the CydetoProjectileSmoke shader, which the game loads by name; no renderer runs here.
